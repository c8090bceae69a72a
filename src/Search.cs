/*
 * Searches companies and contacts in the current instance by a text term and by custom-field
 * filters posted back from the page. btnSearch_Click builds two parallel SQL strings, adding a
 * join, a condition and a selected column per filter, and adds a matching grid column to both
 * grids. It then runs the two queries one after the other on the shared Cmd, clearing parameters
 * between them. A "q" query string runs the search at once on a first load.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using ZendeBex.BusinessLayer;
using NorviNix;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

namespace ZendeBex
{
	public partial class Search : CRMPage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			ActiveMenuElement=MenuElements.NONE;

			// Decodes q into the box and calls the handler directly; the handler ignores its
			// sender and event arguments.
			if (!IsPostBack && Request.QueryString["q"]!=null)
			{
				tbSearch.Text=Server.UrlDecode(Request.QueryString["q"]);
				btnSearch_Click(null, null);
			}

			// The custom-field repeater is bound on every request, postbacks included.
			ShowCustomFields();
		}

		private void ShowCustomFields()
		{
			rptCustomFields.DataSource=CustomFields.GetFieldValues(
				NorviNix.Instance.CurrentInstanceID,
				0, EntityType.None, true);
			rptCustomFields.DataBind();

			rptCustomFields.Visible=rptCustomFields.Items.Count>0;
		}

		protected void btnSearch_Click(object sender, EventArgs e)
		{
			string searchString=tbSearch.Text;
			searchString=searchString.Trim();

			//filter companies/contacts that are assigned to current user only
			bool filterByCurrUserId=Settings.ShowEntitiesToSubscribersOnly && !this.IsAdmin;

			// TOP 40 caps each grid at 40 rows.
			string COMPANY_BASE_QUERY_FIELDS="SELECT TOP 40 crmCompanies.* ";
			string COMPANY_BASE_QUERY_FROM=" FROM crmCompanies ";
			string companyBaseQueryWhere=" WHERE crmCompanies.InstanceID="+NorviNix.Instance.CurrentInstanceID+" AND (Name LIKE @Name OR Email LIKE @Email OR Comments LIKE @Comments OR Address1 LIKE @Address1 OR Address2 LIKE @Address2 OR City LIKE @City OR Country LIKE @Country OR Website LIKE @Website) ";
			if (filterByCurrUserId)
				companyBaseQueryWhere+=" AND crmCompanies.AssignedToUserID=@CurrUserID ";

			string CONTACT_BASE_QUERY_FIELDS="SELECT TOP 40 crmContacts.*, crmContacts.FirstName + ' ' + crmContacts.LastName as Name ";
			string CONTACT_BASE_QUERY_FROM=" FROM crmContacts ";
			string contactBaseQueryWhere=" WHERE crmContacts.InstanceID="+NorviNix.Instance.CurrentInstanceID+" AND (FirstName LIKE @FirstName OR LastName LIKE @LastName OR Email LIKE @Email OR Comments LIKE @Comments OR Address1 LIKE @Address1 OR Address2 LIKE @Address2 OR City LIKE @City OR Country LIKE @Country) ";
			if (filterByCurrUserId)
				contactBaseQueryWhere+=" AND crmContacts.AssignedToUserID=@CurrUserID ";
			
			
			// The result maps field IDs to posted values; for date fields the value is a
			// DateRange.
			var customFilters=CustomFields.ReadCustomFieldsFromPostBack(this.Context, false);
			var customParams=new Dictionary<string, object>();
			
			//филтровка по кастомным полям
			foreach(var filterFieldId in customFilters.Keys)
			{
				// Each filter gets its own alias, suffixed with the field ID, so several filters
				// join separately; the INNER JOIN drops entities with no value for that field.
				COMPANY_BASE_QUERY_FROM+=" INNER JOIN crmCustomFieldCompanyValues crmCustomFieldCompanyValues_"+filterFieldId+ " ON crmCustomFieldCompanyValues_"+filterFieldId+".CompanyID = crmCompanies.CompanyID AND crmCustomFieldCompanyValues_"+filterFieldId+".FieldID="+filterFieldId+" ";
				CONTACT_BASE_QUERY_FROM+=" INNER JOIN crmCustomFieldContactValues crmCustomFieldContactValues_"+filterFieldId+" ON crmCustomFieldContactValues_"+filterFieldId+".ContactID = crmContacts.ContactID AND crmCustomFieldContactValues_"+filterFieldId+".FieldID="+filterFieldId+" ";

				var fieldType = CustomFields.GetFieldType(filterFieldId);
				// Combo values hold an option ID as text, which is cast to int to reach the option
				// row, and the grid shows the option text.
				if (fieldType == CustomFieldType.SelectionCombo)//join to option values
				{
					COMPANY_BASE_QUERY_FROM +=" INNER JOIN crmCustomFieldOptions crmCustomFieldOptions_"+filterFieldId+" ON crmCustomFieldOptions_" + filterFieldId + ".FieldID=" + filterFieldId + 
						" AND crmCustomFieldOptions_" + filterFieldId + ".OptionID=cast(crmCustomFieldCompanyValues_" + filterFieldId + ".Value as int) ";


					CONTACT_BASE_QUERY_FROM += " INNER JOIN crmCustomFieldOptions crmCustomFieldOptions_" + filterFieldId + " ON crmCustomFieldOptions_" + filterFieldId + ".FieldID=" + filterFieldId +
						" AND crmCustomFieldOptions_" + filterFieldId + ".OptionID=cast(crmCustomFieldContactValues_" + filterFieldId + ".Value as int) ";


					companyBaseQueryWhere += " AND (crmCustomFieldOptions_" + filterFieldId + ".OptionID=@cf" + filterFieldId + ") ";
					contactBaseQueryWhere += " AND (crmCustomFieldOptions_" + filterFieldId + ".OptionID=@cf" + filterFieldId + ") ";
					// A null filter value becomes an empty string, so a parameter still exists for
					// @cf plus the field ID.
					customParams["@cf" + filterFieldId] = customFilters[filterFieldId] ?? "";

					COMPANY_BASE_QUERY_FIELDS+= ", crmCustomFieldOptions_" + filterFieldId + ".OptionValue as cfvalue" + filterFieldId + " ";
					CONTACT_BASE_QUERY_FIELDS += ", crmCustomFieldOptions_" + filterFieldId + ".OptionValue as cfvalue" + filterFieldId + " ";

				}
				else if (fieldType == CustomFieldType.Date)
				{
					// The cast throws if a date field's value is not a DateRange.
					var range = (DateRange)customFilters[filterFieldId];

					// BETWEEN is inclusive, so values equal to either bound match.
					companyBaseQueryWhere+=" AND (cast(crmCustomFieldCompanyValues_"+filterFieldId+".Value as datetime) BETWEEN '"+range.From.ToString("yyyy-MM-dd")+"' AND '"+range.To.ToString("yyyy-MM-dd")+"') ";
					contactBaseQueryWhere+=" AND (cast(crmCustomFieldContactValues_"+filterFieldId+".Value as datetime) BETWEEN '"+range.From.ToString("yyyy-MM-dd")+"' AND '"+range.To.ToString("yyyy-MM-dd")+"') ";
					COMPANY_BASE_QUERY_FIELDS+=", crmCustomFieldCompanyValues_"+filterFieldId+".Value as cfvalue"+filterFieldId+" ";
					CONTACT_BASE_QUERY_FIELDS+= ", crmCustomFieldContactValues_"+filterFieldId+".Value as cfvalue"+filterFieldId+" ";
				}
				else
				{
					companyBaseQueryWhere+=" AND (crmCustomFieldCompanyValues_"+filterFieldId+".Value=@cf"+filterFieldId+") ";
					contactBaseQueryWhere+=" AND (crmCustomFieldContactValues_"+filterFieldId+".Value=@cf"+filterFieldId+") ";
					customParams["@cf"+filterFieldId]=customFilters[filterFieldId] ?? "";
					COMPANY_BASE_QUERY_FIELDS+= ", crmCustomFieldCompanyValues_"+filterFieldId+".Value as cfvalue"+filterFieldId+" ";
					CONTACT_BASE_QUERY_FIELDS+= ", crmCustomFieldContactValues_"+filterFieldId+".Value as cfvalue"+filterFieldId+" ";
				}

				// A single BoundColumn is added to both grids; its DataField matches the cfvalue
				// alias selected above.
				var col=new BoundColumn();
				col.HeaderText=CustomFields.GetFieldNameById(filterFieldId);
				col.DataField="cfvalue"+filterFieldId+"";
				gridCompanies.Columns.Add(col);
				gridContacts.Columns.Add(col);
				col.ItemStyle.CssClass="grey";

				// {0:d} renders dates in the short date pattern.
				if (fieldType == CustomFieldType.Date)
					col.DataFormatString="{0:d}";
			}

			// "ab" with no filters returns here, but "ab" with any filter searches for %ab%; the
			// filter columns have already been added either way.
			if (searchString.Length<3 && !customFilters.Any())//if nothing to search
				return;
			
			Cmd.CommandText=COMPANY_BASE_QUERY_FIELDS+COMPANY_BASE_QUERY_FROM+companyBaseQueryWhere;
			// Wrapping the term in % gives a substring match in every listed column.
			Cmd.Parameters.AddWithValue("@Name", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Email", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Comments", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Address1", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Address2", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@City", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Country", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Website", "%" + searchString + "%");
			Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
			if (filterByCurrUserId)
				Cmd.Parameters.AddWithValue("@CurrUserID", CurrentUserID);
			foreach (var customParam in customParams)
				Cmd.Parameters.AddWithValue(customParam.Key, customParam.Value);

			
			Cn.Open();
			var reader=Cmd.ExecuteReader();
			
			// The grid binds straight from the open reader, which must be closed before the next
			// ExecuteReader on this connection.
			gridCompanies.DataSource=reader;
			gridCompanies.DataBind();
			reader.Close();
			
			// Cleared because the contact query reuses names such as @Email and @InstanceID.
			Cmd.Parameters.Clear();
			Cmd.CommandText=CONTACT_BASE_QUERY_FIELDS+CONTACT_BASE_QUERY_FROM+contactBaseQueryWhere;
			Cmd.Parameters.AddWithValue("@FirstName", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@LastName", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Email", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Comments", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Address1", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Address2", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@City", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@Country", "%"+searchString+"%");
			Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
			if (filterByCurrUserId)
				Cmd.Parameters.AddWithValue("@CurrUserID", CurrentUserID);
			foreach (var customParam in customParams)
				Cmd.Parameters.AddWithValue(customParam.Key, customParam.Value);
			
			reader=Cmd.ExecuteReader();
			
			gridContacts.DataSource=reader;
			gridContacts.DataBind();
			reader.Close();

			Cmd.Parameters.Clear();
			Cn.Close();

			// A grid with no rows, or one never bound, is hidden.
			gridCompanies.Visible=gridCompanies.Items.Count>0;
			gridContacts.Visible=gridContacts.Items.Count>0;

		}
	}
}

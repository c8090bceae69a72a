/*
 * Lists the contacts, or the leads when Leads=1, of the current instance. The list can be filtered
 * by the TagID and AssignedTo query values, and it is paged. Each user's column choices are stored
 * in CurrUserColsSettings. When an admin sends CSV=1, Page_Load writes the same query as a CSV
 * file and ends the response before any list binding. BindEverything binds the custom-field
 * chooser, the grid and the column checkboxes. It runs on the first load and again after columns
 * are saved or contacts are deleted. The tag cloud is rebuilt in PreRender on every request.
 */
namespace ZendeBex
{
	using System;
	using System.Data.SqlClient;
	using ZendeBex.BusinessLayer;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections.Generic;
	using System.Data;

	public class Contacts : CRMEntityListPage
	{
		protected List<String> CustomFieldsShown;
		private DataTable _contactsCustomFields;
		protected Boolean _showLeads;

		protected Label lnkNewContact;
		protected CheckBox cbShowEmailColumn;
		protected CheckBox cbShowPhoneColumn;
		protected CheckBox cbShowFaxColumn;
		protected CheckBox cbShowAddrColumn;
		protected CheckBox cbShowCityColumn;
		protected CheckBox cbShowStateColumn;
		protected CheckBox cbShowCountryColumn;
		protected CheckBox cbShowLastNoteColumn;
		protected CheckBox cbShowAssigneeColumn;
		protected Repeater rptShowCustomFields;
		protected Button btnSaveColumns;
		protected Label lnkImport;
		protected Label lblExport;
		protected Label lblTags;
		protected HtmlGenericControl tdTags;
		protected HtmlGenericControl spanNoTags;
		protected HtmlAnchor lnkShowAll;
		protected HtmlAnchor lnkAssignedToMe;
		protected Repeater rptContacts;
		protected HtmlGenericControl spanNoContacts;
		protected Button btnDel;

		protected void Page_Load(Object sender, EventArgs e)
		{
			// Any value other than "1", or no value at all, means contacts.
			_showLeads = Request.QueryString["Leads"] == "1";
			ActiveMenuElement = _showLeads ? MenuElements.Leads : MenuElements.Contacts;
			if (_showLeads)
				HelpFile = "help/leads.htm";

			// Only admins get the export; for other users CSV=1 is ignored and the normal page is
			// shown.
			if (Request.QueryString["CSV"] == "1" && IsAdmin)
			{
				ExportToCsv(Request.QueryString["sort"]);
				return;
			}

			lnkShowAll.Visible = Request.QueryString["TagID"] != null;
			// "Show all" appears only under a tag filter and links back with no tag or assignee
			// filter, keeping the leads or contacts mode.
			lnkShowAll.HRef = "Contacts.aspx?Leads="+(_showLeads ? "1" : "0");
			lnkAssignedToMe.Visible = Request.QueryString["AssignedTo"] == null;
			// The link's query string replaces the current one, so an active tag filter is dropped
			// when switching to "assigned to me".
			lnkAssignedToMe.HRef = "?AssignedTo=" + CurrentUserID + "&Leads=" + (_showLeads ? "1" : "0");

			if (!IsPostBack)
				BindEverything();		
		}

		private void BindEverything()
		{
			// The chooser lists the custom fields a user can add as grid columns; its items supply
			// the showCustomFields form keys read by btnSaveColumns_Click.
			_contactsCustomFields = CustomFields.GetFieldsForCompaniesOrContacts(NorviNix.Instance.CurrentInstanceID, false, true, false);
			rptShowCustomFields.DataSource = _contactsCustomFields;
			rptShowCustomFields.DataBind();

			BindContactsGrid(Request.QueryString["sort"]);
			
			cbShowAddrColumn.Checked = CurrUserColsSettings.ShowAddressColumn;
			cbShowAssigneeColumn.Checked = CurrUserColsSettings.ShowAssigneeColumn;
			cbShowCityColumn.Checked = CurrUserColsSettings.ShowCityColumn;
			cbShowStateColumn.Checked = CurrUserColsSettings.ShowStateColumn;
			cbShowCountryColumn.Checked = CurrUserColsSettings.ShowCountryColumn;
			cbShowEmailColumn.Checked = CurrUserColsSettings.ShowEmailColumn;
			cbShowFaxColumn.Checked = CurrUserColsSettings.ShowFaxColumn;
			cbShowLastNoteColumn.Checked = CurrUserColsSettings.ShowLastNoteColumn;
			cbShowPhoneColumn.Checked = CurrUserColsSettings.ShowPhoneColumn;
		}

		/// <summary>
		/// Runs on every request, postbacks included, so the tag cloud is present after saving
		/// columns or deleting. Each tag link keeps the current leads or contacts mode.
		/// </summary>
		protected void Page_PreRender(object sender, EventArgs e)
		{
			//tags
			var html = TagUtils.GetTagCloudHTML(TagUtils.GetAllContactTags(NorviNix.Instance.CurrentInstanceID, _showLeads),
				"<a href=\"Contacts.aspx?Leads="+(_showLeads ? "1" : "0")+"&TagID={0}\" {2}>{1} ({3})</a> ");

			// When there are no tags, tdTags keeps the content it has in the markup.
			if (!String.IsNullOrEmpty(html))
				tdTags.InnerHtml = html;
		}

		private void BindContactsGrid(String sortColumnName)
		{
			// GetContacts also returns, through CustomFieldsShown, the custom columns actually
			// included, which the grid templates use.
			DataTable table = Contact.GetContacts(NorviNix.Instance.CurrentInstanceID, out CustomFieldsShown, 
				Request.QueryString["TagID"], 
				Request.QueryString["AssignedTo"], 
				sortColumnName,
				CurrUserColsSettings.CustomFieldsToShowInContacts,
				_showLeads);

			// MakePagedDataSource limits the table to the current page and writes the pager markup
			// into _pagerString.
			rptContacts.DataSource = MakePagedDataSource(rptContacts, table, out _pagerString);
			rptContacts.DataBind();

			// With an empty result the grid is hidden and the "no contacts" text is shown instead.
			rptContacts.Visible = rptContacts.Items.Count > 0;
			spanNoContacts.Visible = !rptContacts.Visible;

			Cn.Close();
		}

		private void ExportToCsv(String sortColumnName)
		{
			DataTable table = Contact.GetContacts(NorviNix.Instance.CurrentInstanceID, out CustomFieldsShown,
				Request.QueryString["TagID"],
				Request.QueryString["AssignedTo"],
				sortColumnName,
				CurrUserColsSettings.CustomFieldsToShowInContacts, 
				_showLeads);

			// Clearing discards any buffered page output, so the download holds only CSV.
			Response.Clear();
			Response.ContentType = "text/csv";
			Response.AddHeader("Content-Disposition",
				"attachment;filename=" + (_showLeads ? "leads" : "contacts") + ".csv");

			// i puts a CRLF between rows but not after the last one; no header row is written.
			Int32 i = 0;
			foreach (DataRow row in table.Rows)
			{
				if (i != 0)
					Response.Write("\r\n");
				i++;

				// Every field is quoted and inner quotes are doubled, so a"b becomes "a""b". Each
				// line has sixteen fields: fifteen columns from the row plus the tags.
				Response.Write("\"");
				Response.Write(row["FirstName"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["LastName"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["Title"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["Email"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["Phone"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["Fax"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["MobilePhone"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["Address1"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["Address2"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["City"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["StateRegion"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["Country"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["PostalCode"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["Comments"].ToString().Replace("\"", "\"\""));

				Response.Write("\",\"");
				Response.Write(row["CompanyName"].ToString().Replace("\"", "\"\""));

				// Tags come from a separate lookup on the shared Cmd for each exported row.
				Response.Write("\",\"");
				//getting tags
				Response.Write(TagUtils.GetContactTagsString(Convert.ToInt32(row["ContactID"]), Cmd).Replace("\"", "\"\""));

				Response.Write("\"");
			}
			// Ending the response stops page processing, so no HTML is appended to the file.
			Response.End();
		}

		/// <summary>
		/// Called from the grid template with a boxed ContactID; the unboxing cast needs the value
		/// to be an Int32.
		/// </summary>
		protected String GetAvatarImagePath(Object oContactId)
		{
			return Contact.GetContactImagePath((Int32)oContactId, Cmd);
		}

		#region Save columns

		protected void btnSaveColumns_Click(Object sender, EventArgs e)
		{
			CurrUserColsSettings.ShowAddressColumn = cbShowAddrColumn.Checked;
			CurrUserColsSettings.ShowAssigneeColumn = cbShowAssigneeColumn.Checked;
			CurrUserColsSettings.ShowCityColumn = cbShowCityColumn.Checked;
			CurrUserColsSettings.ShowStateColumn = cbShowStateColumn.Checked;
			CurrUserColsSettings.ShowCountryColumn = cbShowCountryColumn.Checked;
			CurrUserColsSettings.ShowEmailColumn = cbShowEmailColumn.Checked;
			CurrUserColsSettings.ShowFaxColumn = cbShowFaxColumn.Checked;
			CurrUserColsSettings.ShowLastNoteColumn = cbShowLastNoteColumn.Checked;
			CurrUserColsSettings.ShowPhoneColumn = cbShowPhoneColumn.Checked;

		    // The custom-column list is rebuilt from the posted form. Substring(16) strips the
		    // 16-character prefix "showCustomFields", so key showCustomFields12 with value "1"
		    // adds field 12. A non-numeric suffix is skipped.
		    CurrUserColsSettings.CustomFieldsToShowInContacts.Clear();
		    foreach (String key in Request.Form.Keys)
			    if (key.StartsWith("showCustomFields"))
			    {
			        Int32 id;
                    if (Int32.TryParse(key.Substring(16), out id) && Request.Form.Get("showCustomFields" + id) == "1")
					    CurrUserColsSettings.CustomFieldsToShowInContacts.Add(id);
			    }

			// Settings are saved before rebinding so the grid is built from the new column
			// choices.
			CurrUserColsSettings.SaveToDatabase();
			BindEverything();
		}

		#endregion

		protected void btnDel_Click(Object sender, EventArgs e)
		{
			// Same pattern with the five-character prefix "cbDel": cbDel37 posted as "1" deletes
			// contact 37. Each checked contact is deleted by its own call.
			foreach (String key in Request.Form.Keys)
				if (key.StartsWith("cbDel"))
				{
				    Int32 id;
					if (Int32.TryParse(key.Substring(5), out id) && Request.Form.Get("cbDel" + id) == "1")
						ZendeBex.BusinessLayer.Contact.DeleteContact(id);
				}

			BindEverything();
		}
	}
}

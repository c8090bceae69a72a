/*
 * Shows one company's detail page. Page_Load reads CompanyID from the query string, passes it to
 * the comment, task and project child controls, and uses query-string flags to choose which
 * sub-tab is shown and marked active. GetData runs on the first request and again whenever the
 * comments or files controls raise their events. It opens the shared connection, records the view,
 * fills the general and custom fields, loads only the visible sub-tab, and closes the connection
 * before the helpdesk lookup. GetGeneralInfo and GetContacts both reuse the page's Cmd, so each
 * clears its parameters before adding new ones.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
	public class CompanyView : CRMPage
	{
        /// <summary>
        /// Page_Load sets this on every request, before the comment and file event handlers that
        /// also read it run.
        /// </summary>
        protected int _companyId;

		protected Label lblName;
		protected HtmlGenericControl liComments;
		protected Label lblHistory;
		protected HtmlGenericControl liTasks;
		protected Label lblTasks;
		protected HtmlGenericControl liContacts;
		protected Label lblContacts;
		protected HtmlGenericControl liFiles;
		protected Label lblFiles;
		protected HtmlGenericControl liProjects;
		protected Label lblProjects;
		protected Comments Comments1;
		protected Tasks Tasks1;
		protected Files Files1;
		protected Projects1 Projects1;
		protected HtmlGenericControl divContacts;
		protected Repeater rptContacts;
		protected Label lblDetails;
		protected Label lblTags;
		protected HtmlTableRow trHelpdesk;
		protected HtmlAnchor lnkTickets;
		protected HtmlAnchor lnkAssignedTo;
		protected HtmlAnchor aWebsite;
		protected Label lblEmail;
		protected Label lblComments;
		protected Label lblPhone;
		protected Label lblFax;
		protected Label lblMobilePhone;
		protected Label lblAddress1;
		protected Label lblAddress2;
		protected Label lblPostalCode;
		protected Label lblCity;
		protected Label lblStateRegion;
		protected Label lblCountry;
		protected HtmlAnchor linkMap;
		protected Repeater rptCustomFields;

		protected void Page_Load(object sender, EventArgs e)
		{
			ActiveMenuElement = MenuElements.Companies;
            
			// Handlers are attached on every request, postbacks included, because event
			// subscriptions are not carried between requests.
			Comments1.RebindRequired += Comments1_RebindRequired;
            Files1.NewFileAdded += Files1_NewFileAdded;

			// int.Parse throws on a missing or non-numeric CompanyID, so the page fails instead of
			// showing an empty record.
			_companyId = int.Parse(Request.QueryString["CompanyID"]);
            Comments1.EntityId = Tasks1.EntityId = Projects1.EntityId = _companyId;
			Comments1.EntityType = Tasks1.EntityType = Projects1.EntityType = EntityType.Company;

			// Each flag is tested only for presence and its value is ignored, so both ?Tasks= and
			// ?Tasks=0 show the task list.
			Tasks1.Visible = Request.QueryString["Tasks"]!=null;
			divContacts.Visible = Request.QueryString["Contacts"]!=null;
			Files1.Visible = Request.QueryString["Files"]!=null;
			Projects1.Visible = Request.QueryString["Projects"] != null;

			Comments1.Visible = !rptContacts.Visible && !Tasks1.Visible && !Files1.Visible && !Projects1.Visible;

			//V1.1 only show 1 subtab at a time
			if (Comments1.Visible)
				liComments.Attributes["class"]="active2";
			if (Tasks1.Visible)
				liTasks.Attributes["class"]="active2";
			if (divContacts.Visible)
				liContacts.Attributes["class"]="active2";
			if (Files1.Visible)
				liFiles.Attributes["class"]="active2";
			if (Projects1.Visible)
				liProjects.Attributes["class"] = "active2";

			// On postbacks, data is reloaded only through the comment and file event handlers
			// below.
			if (!IsPostBack)
				GetData();
		}

		/// <summary>
		/// Reloads the whole page's data, not only the comments.
		/// </summary>
		void Comments1_RebindRequired(object sender)
		{
			GetData();
		}

		void Files1_NewFileAdded(object sender, System.Collections.Generic.List<BusinessLayer.FileAttachment> attachments)
		{
			// Logs the upload as a file-type comment that carries the attachments, then reloads so
			// the new comment and files appear.
			BusinessLayer.Comments.AddCommentToCompany(_companyId, CurrentUserID, "New file uploaded", CommentType.File, attachments);
			GetData();
		}

		private void GetData()
		{
			// Cn stays open across the history update, the general info query, the GetContacts
			// reader and the tag lookup, all of which use Cmd.
			Cn.Open();

			//save the company view to the "recent items" table
            Company.UpdateViewHistory(Cmd, CurrentUserID, _companyId);

			// If the company is not in the current instance, GetGeneralInfo ends the response, and
			// nothing after this call runs.
			GetGeneralInfo();

            //custom fields:
            rptCustomFields.DataSource = CustomFields.GetFieldValues(NorviNix.Instance.CurrentInstanceID, _companyId, EntityType.Company, true);
            rptCustomFields.DataBind();
			// Hides the custom-fields block when no field values came back.
			rptCustomFields.Visible = rptCustomFields.Items.Count > 0;

			// Only the visible tab is loaded, so hidden tabs cost no queries.
			if (Comments1.Visible)
				Comments1.GetComments(0);
			if (divContacts.Visible)
				GetContacts();
			if (Files1.Visible)
                GetFiles();
			if (Tasks1.Visible)
				Tasks1.GetTasks();
			if (Projects1.Visible)
				Projects1.GetProjects();

			Cn.Close();

			// The helpdesk row needs both a root URL and a shared key; if either is empty, the row
			// is hidden and the lookup is skipped.
			trHelpdesk.Visible = !string.IsNullOrEmpty(Settings.HDRootUrl) && !string.IsNullOrEmpty(Settings.HDSharedKey);
            
			if (trHelpdesk.Visible)
			{
				//some HD integration
				var hdCompanyId = HDIntegration.GetHdCompanyIdByCrmCompanyId(_companyId);
				// A null id and -1 both mean no match, so the link is greyed out and given an
				// alert instead of a target.
				if (hdCompanyId.HasValue && hdCompanyId.Value != -1)
					lnkTickets.HRef = string.Format("{0}?FromCompanyID={1}", HDIntegration.GetNormalizedHdUrl(), hdCompanyId);
				else
				{
					lnkTickets.Attributes["class"] = "grey";
					lnkTickets.Attributes["onclick"] = "alert('Unable to find the company in Jitbit HelpDesk');";
					lnkTickets.Title = "Unable to find the company in Jitbit HelpDesk";
				}
			}
		}

		private void GetContacts()
		{
            // Clears parameters left on the shared Cmd by earlier queries so that only @CompanyID
            // is sent.
            Cmd.Parameters.Clear();
            // Contacts are filtered by company only; GetGeneralInfo, which runs first, has already
            // checked the company against the current instance.
            Cmd.CommandText = "SELECT ContactID, crmContacts.FirstName+' '+crmContacts.LastName as Name, Email, Title, Comments, Phone FROM crmContacts WHERE CompanyID=@CompanyID";
            Cmd.Parameters.AddWithValue("@CompanyID", _companyId);
			var c = Cmd.ExecuteReader();
			// The repeater binds straight from the open reader, which must be closed before Cmd
			// runs another query on the connection.
			rptContacts.DataSource = c;
			rptContacts.DataBind();
			c.Close();
		}

        private void GetFiles()
        {
			Files1.DataSourceTable = Attachments.GetFiles(_companyId, EntityType.Company);
			Files1.DataBind();
        }

		private void GetGeneralInfo()
		{
			Cmd.Parameters.Clear();
			// The LEFT JOIN keeps companies with no assignee; AssigneeUsername is then DBNull,
			// which ToString turns into an empty string.
			Cmd.CommandText = @"SELECT crmCompanies.*, crmUsers.UserName AS AssigneeUsername
				FROM crmCompanies
				LEFT JOIN crmUsers ON crmUsers.UserID=crmCompanies.AssignedToUserID
				WHERE CompanyID=@CompanyID AND crmCompanies.InstanceID=@InstanceID";
			Cmd.Parameters.AddWithValue("@CompanyID", _companyId);
			Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);

			var r = Cmd.ExecuteReader();

			if (r.Read())
			{
				lblAddress1.Text = HttpUtility.HtmlEncode(r["Address1"].ToString());
				lblAddress2.Text = HttpUtility.HtmlEncode(r["Address2"].ToString());

				var name = r["Name"].ToString();
				// The page title and the name label share the same encoded name.
				Title = lblName.Text = HttpUtility.HtmlEncode(name);

				lblEmail.Text = HttpUtility.HtmlEncode(r["Email"].ToString());

				// A company email turns on the checkbox for copying a note to it; its label is
				// built as HTML with the name and address encoded.
				if (!string.IsNullOrEmpty(r["Email"].ToString()))
				{
					Comments1.ShowSendToConpamyContactCheckbox = true;
					Comments1.SendToConpamyContactCheckboxText = string.Format("Send a copy of this note to <b>{0}</b> at <i>{1}</i>", HttpUtility.HtmlEncode(r["Name"].ToString()), HttpUtility.HtmlEncode(r["Email"].ToString()));
				}
				else
				{
					Comments1.ShowSendToConpamyContactCheckbox = false;
				}

				// The website is always shown as text, but only http or https values become the
				// href, so a value without a scheme is shown but not linked.
				var website = r["Website"].ToString();
				//only a web address becomes the link target
				if (website.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || website.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
					aWebsite.HRef = website;
				aWebsite.InnerText = website;
				lblPhone.Text = HttpUtility.HtmlEncode(r["Phone"].ToString());
				lblFax.Text = HttpUtility.HtmlEncode(r["Fax"].ToString());
				lblMobilePhone.Text = HttpUtility.HtmlEncode(r["MobilePhone"].ToString());

				lblPostalCode.Text = HttpUtility.HtmlEncode(r["PostalCode"].ToString());
				lblStateRegion.Text = HttpUtility.HtmlEncode(r["StateRegion"].ToString());
				lblCity.Text = HttpUtility.HtmlEncode(r["City"].ToString());
				lblCountry.Text = HttpUtility.HtmlEncode(r["Country"].ToString());
				// Comments are encoded first and only then get <br/> for line breaks, so those
				// breaks are the only markup.
				lblComments.Text = HttpUtility.HtmlEncode(r["Comments"].ToString()).Replace("\n", "<br/>");

				// Each part is URL-encoded separately and joined with +, in the order city,
				// country, region, postal code, then both address lines; empty fields still add a
				// +.
				var addresslink = HttpUtility.UrlEncode(r["City"].ToString()) + "+" + HttpUtility.UrlEncode(r["Country"].ToString()) + "+" + HttpUtility.UrlEncode(r["StateRegion"].ToString()) + "+" + HttpUtility.UrlEncode(r["PostalCode"].ToString()) +
					"+" + HttpUtility.UrlEncode(r["Address1"].ToString()) + "+" + HttpUtility.UrlEncode(r["Address2"].ToString());
				linkMap.HRef = "http://maps.google.com/maps?q=" + addresslink.Replace(" ", "+");

				// The assignee link is set only when the join found a user.
				if (r["AssigneeUsername"].ToString() != "")
				{
					lnkAssignedTo.InnerText = r["AssigneeUsername"].ToString();
					lnkAssignedTo.HRef = "ViewUser.aspx?UserID=" + r["AssignedToUserID"];
				}
			}
			else
			{
				//not a company of this instance
				r.Close();
				// The reader and connection are closed before Response.End, which stops the page
				// so that no further code runs for a company that does not exist or belongs to
				// another instance.
				Cn.Close();
				Response.End();
			}

			// The reader must be closed before the tag query reuses Cmd on the connection that
			// GetData still has open.
			r.Close();

			//get tags
			lblTags.Text = TagUtils.GetCompanyTagsLinkString(_companyId, Cmd);
		}
	}
}

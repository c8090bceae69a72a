/*
 * Renders the detail page for one contact or lead, identified by the ContactID query value. A set
 * of tabs shows one or more of four child controls (comments, tasks, files, projects). Page_Load
 * reads the id and wires the child controls on every request, but reloads data only on the first
 * request. After that, handlers for lead conversion, comment changes and new files each call
 * GetData to refresh the page. GetData opens the shared connection Cn, records the view, and fills
 * the general info and custom fields. It then loads only the tabs that are visible and closes Cn.
 * GetGeneralInfo, the view-history update and the tag lookup all reuse the shared Cmd.
 */
namespace ZendeBex
{
	using System;
	using System.Data.SqlClient;
	using System.Collections.Generic;
	using ZendeBex.BusinessLayer;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using NorviNix;
	using System.Web;

	public class ContactView : CRMPage
	{
		#region Privates

		protected Int32 _contactId;
		/// <summary>
		/// Set only by GetGeneralInfo from the IsLead column; it chooses between the Leads and
		/// Contacts menu entries and shows or hides the lead-status row.
		/// </summary>
		protected Boolean _isLead;

		#endregion

		protected LinkButton btnConvert;
		protected Label lblName;
		protected Label lblTitle;
		protected Label lblAt;
		protected HtmlAnchor aCompany2;
		protected HtmlGenericControl liComments;
		protected Label lblHistory;
		protected HtmlGenericControl liTasks;
		protected Label lblTasks;
		protected HtmlGenericControl liFiles;
		protected Label lblFiles;
		protected HtmlGenericControl liProjects;
		protected Label lblProjects;
		protected Comments Comments1;
		protected Tasks Tasks1;
		protected Files Files1;
		protected Projects1 Projects1;
		protected Label lblTags;
		protected HtmlAnchor lnkAssignedTo;
		protected HtmlTableRow trLeadStatus;
		protected Label lblLeadStatus;
		protected HtmlAnchor aCompany1;
		protected Label lblTitle2;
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

		protected void Page_Load(Object sender, EventArgs e)
		{
			ActiveMenuElement = MenuElements.Contacts;

			// Handlers are attached on every request, postbacks included, so the child controls'
			// events reach this page when they fire later in the lifecycle.
			Comments1.RebindRequired += Comments1_RebindRequired;
			Files1.NewFileAdded += Files1_NewFileAdded;

			// Parsed on every request, so event handlers that run after Page_Load see the id;
			// Int32.Parse throws if ContactID is missing or not an integer.
			_contactId = Int32.Parse(Request.QueryString["ContactID"]);
			// The chained assignment gives one id to three controls; Files1 gets no id and is
			// filled through GetFiles instead.
			Comments1.EntityId = Tasks1.EntityId = Projects1.EntityId = _contactId;

			Comments1.EntityType = Tasks1.EntityType = Projects1.EntityType = EntityType.Contact;

			//which tab to show?
			Tasks1.Visible = Request.QueryString["Tasks"] != null;
			Files1.Visible = Request.QueryString["Files"] != null;
			Projects1.Visible = Request.QueryString["Projects"] != null;
			// Comments is the default tab only when none of the other three keys is present; for
			// example ?ContactID=5&Files=1 shows only Files. Any combination of keys can make
			// several tabs visible.
			Comments1.Visible = !Tasks1.Visible && !Files1.Visible && !Projects1.Visible;

			if (Comments1.Visible)
				liComments.Attributes["class"] = "active2";
			if (Tasks1.Visible)
				liTasks.Attributes["class"] = "active2";
			if (Files1.Visible)
				liFiles.Attributes["class"] = "active2";
			if (Projects1.Visible)
				liProjects.Attributes["class"] = "active2";
			
			// On postbacks nothing is reloaded here; each event handler calls GetData itself,
			// after the action it performs.
			if (!IsPostBack)			
				GetData();					
		}

		protected void btnConvert_Click(Object sender, EventArgs e)
		{
			// Rebinding afterwards re-reads IsLead, so the menu entry and the lead-status row
			// change right after conversion.
			Contact.ConvertLead(_contactId, CurrentUserID);
			GetData();
		}

		#region File upload

		private void Comments1_RebindRequired(Object sender)
		{
			GetData();
		}
				
		private void Files1_NewFileAdded(Object sender, List<FileAttachment> attachments)
		{
			// The uploaded or picked files are stored as a File-type comment on the contact, and
			// the page is then rebound so the comment appears.
			ZendeBex.BusinessLayer.Comments.AddCommentToContact(_contactId, CurrentUserID, "New file uploaded", CommentType.File, attachments);
			GetData();	
		}
		#endregion

		#region Data

		private void GetData()
		{
			// Cn stays open across the whole sequence because the view-history update, the general
			// info query and the tag lookup all run on the shared Cmd.
			Cn.Open();

			Contact.UpdateViewHistory(Cmd, CurrentUserID, _contactId);
			GetGeneralInfo();

			rptCustomFields.DataSource = CustomFields.GetFieldValues(NorviNix.Instance.CurrentInstanceID, _contactId, EntityType.Contact, true);
			rptCustomFields.DataBind();
			// The custom-field block is hidden when the contact has no field values.
			rptCustomFields.Visible = rptCustomFields.Items.Count > 0;

			if (Comments1.Visible)
				Comments1.GetComments(0, null);

			if (Tasks1.Visible)
				Tasks1.GetTasks(0, false, false);

			if (Files1.Visible)
				GetFiles();

			if (Projects1.Visible)
				Projects1.GetProjects();

			Cn.Close();
		}

		private void GetGeneralInfo()
		{
			// Cmd is shared, so parameters left by an earlier call must be cleared before
			// @ContactID is added again.
			Cmd.Parameters.Clear();
			// Filtering on InstanceID means a contact of another instance returns no row. The LEFT
			// JOINs keep the contact when it has no company or assignee; CompanyName and
			// AssigneeUsername are then DBNull, which ToString turns into "".
			Cmd.CommandText = @"SELECT crmContacts.*, crmCompanies.Name as CompanyName, crmUsers.UserName AS AssigneeUsername
				FROM crmContacts
				LEFT JOIN crmCompanies ON crmContacts.CompanyID=crmCompanies.CompanyID
				LEFT JOIN crmUsers ON crmUsers.UserID=crmContacts.AssignedToUserID
				WHERE ContactID=@ContactID AND crmContacts.InstanceID=@InstanceID";

			Cmd.Parameters.AddWithValue("@ContactID", _contactId);
			Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
			SqlDataReader reader = Cmd.ExecuteReader();
			if (reader.Read())
			{
				lblAddress1.Text = HttpUtility.HtmlEncode(reader["Address1"].ToString());
				lblAddress2.Text = HttpUtility.HtmlEncode(reader["Address2"].ToString());
				var firstName = reader["FirstName"].ToString();
				// The page title is the raw full name, while the label gets the HTML-encoded form
				// of the same text.
				Title = firstName + " " + reader["LastName"];
				lblName.Text = HttpUtility.HtmlEncode(Title);

				_isLead = Convert.ToBoolean(reader["IsLead"]);

				ActiveMenuElement = _isLead ? MenuElements.Leads : MenuElements.Contacts;
				trLeadStatus.Visible = _isLead;
				// The label is filled for contacts too; only the visibility of trLeadStatus
				// decides whether it shows.
				lblLeadStatus.Text = ((LeadStatus)reader["LeadStatus"]).GetDescription();

				lblEmail.Text = HttpUtility.HtmlEncode(reader["Email"].ToString());

                // The option to mail a copy of a note is offered only when the contact has an
                // email. The checkbox text is HTML, so the first name and address are encoded
                // before being placed inside it.
                if (!string.IsNullOrEmpty(reader["Email"].ToString()))
                {
                    Comments1.ShowSendToConpamyContactCheckbox = true;
                    Comments1.SendToConpamyContactCheckboxText = string.Format("Send a copy of this note to <b>{0}</b> at <i>{1}</i>", HttpUtility.HtmlEncode(firstName), HttpUtility.HtmlEncode(reader["Email"].ToString()));
                }
                else
                {
                    Comments1.ShowSendToConpamyContactCheckbox = false;
                }

				lblPhone.Text = HttpUtility.HtmlEncode(reader["Phone"].ToString());
				lblFax.Text = HttpUtility.HtmlEncode(reader["Fax"].ToString());
				lblMobilePhone.Text = HttpUtility.HtmlEncode(reader["MobilePhone"].ToString());
				lblPostalCode.Text = HttpUtility.HtmlEncode(reader["PostalCode"].ToString());
				lblStateRegion.Text = HttpUtility.HtmlEncode(reader["StateRegion"].ToString());
				lblCity.Text = HttpUtility.HtmlEncode(reader["City"].ToString());
				lblCountry.Text = HttpUtility.HtmlEncode(reader["Country"].ToString());

				// Each address part is URL-encoded separately and the parts are joined with '+';
				// empty fields leave adjacent '+' signs.
				String srcAddr = HttpUtility.UrlEncode(reader["City"].ToString()) + "+" +
								 HttpUtility.UrlEncode(reader["Country"].ToString()) + "+" +
								 HttpUtility.UrlEncode(reader["StateRegion"].ToString()) + "+" +
								 HttpUtility.UrlEncode(reader["PostalCode"].ToString()) + "+" +
								 HttpUtility.UrlEncode(reader["Address1"].ToString()) + "+" +
								 HttpUtility.UrlEncode(reader["Address2"].ToString());
				linkMap.HRef = "http://maps.google.com/maps?q=" + srcAddr.Replace(" ", "+");
				
				// The assignee link is filled only when the join found a user; otherwise it keeps
				// whatever the markup gives it.
				if (reader["AssigneeUsername"].ToString() != "")
				{
					lnkAssignedTo.InnerText = reader["AssigneeUsername"].ToString();
					lnkAssignedTo.HRef = "ViewUser.aspx?UserID=" + reader["AssignedToUserID"].ToString();					
				}

				// Both company anchors receive the same name and link, but only aCompany2 and
				// lblAt are hidden when the company name is empty.
				if (reader["CompanyName"].ToString() != "")
				{
					aCompany2.InnerText = aCompany1.InnerText = reader["CompanyName"].ToString();
					aCompany2.HRef = aCompany1.HRef =  "CompanyView.aspx?CompanyID=" +  reader["CompanyID"].ToString();
					aCompany2.Visible = true;
					lblAt.Visible = true;
				}
				else
				{
					aCompany2.Visible = false;
					lblAt.Visible = false;
				}

				if(reader["Title"].ToString()!="")
				{
					lblTitle2.Text = lblTitle.Text = HttpUtility.HtmlEncode(reader["Title"].ToString());
					lblTitle.Visible = true;
				}
				else
					lblTitle.Visible = false;

				// The text is encoded before newlines become <br/>, so only the inserted breaks
				// act as markup.
				lblComments.Text = HttpUtility.HtmlEncode(reader["Comments"].ToString()).Replace("\n", "<br/>");
			}
			else
			{
				//not a contact of this instance
				reader.Close();
				// When no row is found, the response is ended here, so no part of the page is
				// rendered for an id outside the current instance.
				Cn.Close();
				Response.End();
			}
			// The reader must be closed before the tag lookup runs another command on the same Cmd
			// and connection.
			reader.Close();

			//get tags
			lblTags.Text = TagUtils.GetContactTagsLinkString(_contactId, Cmd);
		}

		private void GetFiles()
		{
			// Files are fetched from attachments by contact id and entity type, not from EntityId
			// as with the other tabs.
			Files1.DataSourceTable = ZendeBex.BusinessLayer.Attachments.GetFiles( _contactId, EntityType.Contact);
			Files1.DataBind();
		}
		#endregion
	}
}

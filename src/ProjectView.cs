/*
 * Shows one project's page: it reads the project ID from the query string, stops the response
 * unless that project belongs to the current instance, and picks one of the comments, tasks or
 * files panels from query-string flags. On a first load GetData fills the name, status, value,
 * assignee, tags, linked companies and contacts, custom fields and the visible panel. All database
 * work goes through the shared Cn and Cmd, which each entry point opens and closes around its
 * calls. Child-control events reload everything through GetData, while the add and remove handlers
 * rebind only the two member repeaters.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using ZendeBex.BusinessLayer;
using NorviNix;

namespace ZendeBex
{
	public partial class ProjectView : CRMPage
	{
		/// <summary>
		/// Set in Page_Load on every request, postbacks included, so the click and ItemCommand
		/// handlers, which run after Load, can rely on it.
		/// </summary>
		protected int _projectId;
		
		protected void Page_Load(object sender, EventArgs e)
		{
			ActiveMenuElement=MenuElements.Projects;

			// Handlers are attached again on every request so the child controls' events reach
			// this page on each postback.
			Comments1.RebindRequired+=new Comments.RebindRequiredHandler(Comments1_RebindRequired);
			Files1.NewFileAdded+=new Files.NewFileAddedHandler(Files1_NewFileAdded);

			// A missing or non-numeric ProjectID makes int.Parse throw before the ownership check
			// runs.
			_projectId=int.Parse(Request.QueryString["ProjectID"]);

			if (!ProjectBelongsToCurrentInstance())
			{
				// Response.End ends the request; the return keeps the rest of the method from
				// running.
				Response.End();
				return;
			}

			Tasks1.EntityId=Comments1.EntityId=_projectId;
			Tasks1.EntityType=Comments1.EntityType=EntityType.Project;

			// With Tasks=1&Files=1 both panels show and comments hide; with neither flag only
			// comments show.
			Tasks1.Visible=Request.QueryString["Tasks"]!=null;
			Files1.Visible=Request.QueryString["Files"]!=null;
			Comments1.Visible=!Tasks1.Visible && !Files1.Visible;

			if (Comments1.Visible)
				liComments.Attributes["class"]="active2";

			if (Tasks1.Visible)
				liTasks.Attributes["class"]="active2";

			if (Files1.Visible)
				liFiles.Attributes["class"]="active2";

			
			// Postbacks skip the full reload, and each handler below rebinds only what it changed.
			if (!this.IsPostBack)
				GetData();
		}

		protected void rptCompanies_ItemCommand(object Sender, RepeaterCommandEventArgs e)
		{
			// CommandArgument holds the company ID; after the removal the repeater is queried and
			// bound again so the row disappears.
			if (e.CommandName=="delete")
			{
				Cn.Open();
		
				// A CommandArgument that is not a whole number makes int.Parse throw while the
				// connection is still open.
				Project.RemoveCompanyFromProject(Cmd, _projectId, int.Parse(e.CommandArgument.ToString()));

				rptCompanies.DataSource=Project.GetCompaniesInProject(Cmd, _projectId);
				rptCompanies.DataBind();

				Cn.Close();
			}
		}

		protected void rptContacts_ItemCommand(object Sender, RepeaterCommandEventArgs e)
		{
			// Same flow as the company handler, with CommandArgument holding a contact ID.
			if (e.CommandName=="delete")
			{
				Cn.Open();
		
				Project.RemoveContactFromProject(Cmd, _projectId, int.Parse(e.CommandArgument.ToString()));

				rptContacts.DataSource=Project.GetContactsInProject(Cmd, _projectId);
				rptContacts.DataBind();

				Cn.Close();
			}
		}

		protected string GetCompanyAvatarImagePath(object oCompanyId)
		{
			// The unboxing cast throws InvalidCastException unless the value is a boxed int.
			return Company.GetCompanyImagePath((int)oCompanyId, Cmd);
		}

		protected string GetContactAvatarImagePath(object oContactId)
		{
			return Contact.GetContactImagePath((int)oContactId, Cmd);
		}

		private void Comments1_RebindRequired(object sender)
		{
			GetData();
		}

		/// <summary>
		/// Records the upload as a file-type comment from the current user with the attachments,
		/// then reloads the whole page.
		/// </summary>
		private void Files1_NewFileAdded(object sender, List<FileAttachment> attachments)
		{
			BusinessLayer.Comments.AddCommentToProject(_projectId, null, null, this.CurrentUserID, "New file uploaded", CommentType.File, false, attachments);
			
			GetData();
		}

		/// <summary>
		/// Opens Cn once for all of its helpers; GetGeneralInfo and the repeater queries use Cmd
		/// without opening it themselves.
		/// </summary>
		private void GetData()
		{
			Cn.Open();

			Project.UpdateViewHistory(Cmd, this.CurrentUserID, _projectId);
			
			GetGeneralInfo();
		
			if (Comments1.Visible)
				Comments1.GetComments(0, null);

			if (Tasks1.Visible)
				Tasks1.GetTasks(0, false, false);
			
			if (Files1.Visible)
				GetFiles();

			rptCompanies.DataSource=Project.GetCompaniesInProject(Cmd, _projectId);
			rptCompanies.DataBind();
			rptContacts.DataSource=Project.GetContactsInProject(Cmd, _projectId);
			rptContacts.DataBind();

			rptCustomFields.DataSource = CustomFields.GetFieldValues(
				NorviNix.Instance.CurrentInstanceID,
				_projectId, EntityType.Project, true);
			rptCustomFields.DataBind();
			// Hides the custom-field block when the instance has no values to show.
			rptCustomFields.Visible = rptCustomFields.Items.Count > 0;

			Cn.Close();
		}	

		/// <summary>
		/// Opens and closes its own connection, because it runs in Page_Load before GetData;
		/// returns false when no row matches both the project ID and the current instance.
		/// </summary>
		private bool ProjectBelongsToCurrentInstance()
		{
			Cn.Open();
			// Parameters are cleared before and after, so the shared Cmd carries no leftovers into
			// this query or later ones.
			Cmd.Parameters.Clear();
			Cmd.CommandText="SELECT COUNT(*) FROM crmProjects WHERE ProjectID=@ProjectID AND InstanceID=@InstanceID";
			Cmd.Parameters.AddWithValue("@ProjectID", _projectId);
			Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
			var count=Convert.ToInt32(Cmd.ExecuteScalar());
			Cmd.Parameters.Clear();
			Cn.Close();
			return count>0;
		}

		private void GetFiles()
		{
			Files1.DataSourceTable=Attachments.GetFiles(_projectId, EntityType.Project);
			Files1.DataBind();
		}

		/// <summary>
		/// Needs Cn already open, which GetData takes care of.
		/// </summary>
		private void GetGeneralInfo()
		{
			Cmd.Parameters.Clear();
			Cmd.CommandText=@"SELECT crmProjects.*, crmUsers.UserName AS AssigneeUsername
				FROM crmProjects
				LEFT JOIN crmUsers ON crmUsers.UserID=crmProjects.AssignedToUserID
				WHERE ProjectID=@ProjectID AND crmProjects.InstanceID=@InstanceID";
			Cmd.Parameters.AddWithValue("@ProjectID", _projectId);
			Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
			var reader=Cmd.ExecuteReader();
			if (reader.Read())
			{
				var name = reader["Name"].ToString();

				lblName.Text = HttpUtility.HtmlEncode(name);
				lblName2.Text = HttpUtility.HtmlEncode(name);
				
				this.Title = name;

				// IsClosed true shows "Closed", and any other value shows "Open".
				lblStatus.Text=Convert.ToBoolean(reader["IsClosed"])?"Closed":"Open";

				// "#,##" rounds to whole units with group separators, so 1234567.5 shows as
				// 1,234,568 followed by the currency symbol; zero gives an empty number before the
				// symbol.
				if (!(reader["Value"] is DBNull))
					lblValue.Text=Convert.ToDecimal(reader["Value"]).ToString("#,##") + " " + Currency.GetRegionInfoByCurrencyCode(reader["ValueCurrency"].ToString()).CurrencySymbol;
				
				// The LEFT JOIN yields DBNull when nobody is assigned, and DBNull.ToString() is
				// "", so the link stays unset.
				if (reader["AssigneeUsername"].ToString()!="")
				{
					lnkAssignedTo.InnerText=reader["AssigneeUsername"].ToString();
					lnkAssignedTo.HRef="ViewUser.aspx?UserID="+reader["AssignedToUserID"];
				}
			}
			// The reader must be closed before TagUtils runs another command on the same Cmd.
			reader.Close();
			
			lblTags.Text=TagUtils.GetProjectTagsLinkString(_projectId, Cmd);
		}

		/// <summary>
		/// Reads raw form fields, not server controls; either field, or both, may be filled, and
		/// when both are empty nothing is touched.
		/// </summary>
		protected void btnAdd_Click(object sender, EventArgs e)
		{
			var newCompanyId=this.Request.Form["inputAddCompany"];
			var newContactId=this.Request.Form["inputAddContact"];

			if (string.IsNullOrEmpty(newCompanyId) && string.IsNullOrEmpty(newContactId))
				return;

			Cn.Open();

			if (! string.IsNullOrEmpty(newCompanyId))
				Project.AddCompanyToProject(_projectId, int.Parse(newCompanyId));
			
			if (! string.IsNullOrEmpty(newContactId))
				Project.AddContactToProject(_projectId,  int.Parse(newContactId));

			rptCompanies.DataSource=Project.GetCompaniesInProject(Cmd, _projectId);
			rptCompanies.DataBind();

			rptContacts.DataSource=Project.GetContactsInProject(Cmd, _projectId);
			rptContacts.DataBind();
			
			Cn.Close();

			//clear the boxes
			tbAddNew.Text="type for suggestions";
		}
	}
}

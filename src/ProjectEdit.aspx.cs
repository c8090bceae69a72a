/*
 * Edits an existing project when ProjectID is in the query string; otherwise it creates one,
 * optionally tied to a CompanyID or ContactID from the query string. Page_Load fills the controls
 * on the first request. btnSubmit_Click, after cvldUnqueName has validated the name, saves the
 * name, value, closed state, custom fields, tags and assignee, then redirects to the project view.
 * _projectId stays 0 for a new project, and that zero decides create versus update, the
 * unique-name exclusion and the custom-field lookup. For new projects the page counts existing
 * rows and ends the response once three exist.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public partial class ProjectEdit : CRMEntityEditPage
    {
        protected int _projectId;

        protected void Page_Load(object sender, EventArgs e)
        {
            ActiveMenuElement = MenuElements.Projects;
            // Users are loaded only on the first request; on postback the dropdown keeps its items
            // and selection through view state.
            if (!IsPostBack)
                FillUsersDropDown(ddlAssignTo);

            if (Request.QueryString["ProjectID"] != null)
            {
                // Parsed again on every request because the field does not survive postbacks; a
                // non-numeric ProjectID throws.
                _projectId = int.Parse(Request.QueryString["ProjectID"]);

                btnDelete.Visible = IsAdmin;

                if (!IsPostBack)
                    GetData();
            }
            else
            {
                // CompanyID wins for the label, but on submit both a CompanyID and a ContactID are
                // linked if both are present.
                if (!String.IsNullOrEmpty(Request.QueryString["CompanyID"]))
                {
                    trRelated.Visible = true;
                    int companyId = int.Parse(Request.QueryString["CompanyID"]);
                    lblRelated.Text = "<a target='_blank' href='CompanyView.aspx?CompanyID=" + companyId + "'>@" +
                                  HttpUtility.HtmlEncode(Company.GetCompanyName(companyId)) + "</a> will be involved with this project";
                }
                else if (!String.IsNullOrEmpty(Request.QueryString["ContactID"]))
                {
                    trRelated.Visible = true;
                    int contactId = int.Parse(Request.QueryString["ContactID"]);
                    lblRelated.Text = "<a target='_blank' href='ContactView.aspx?ContactID=" + contactId + "'>@" +
                                  HttpUtility.HtmlEncode(Contact.GetContactFullName(contactId)) + "</a> will be involved with this project";
                }
                
                
                btnDelete.Visible = false;
                cbClosed.Visible = false;

                //if there are already 3 projects, show error
                Cmd.CommandText = "SELECT COUNT(ProjectID) FROM crmProjects";
                Cn.Open();
                int cnt = 0;
                try
                {
                    // A failing query is swallowed, leaving cnt at 0 so the page goes on.
                    cnt = Convert.ToInt32(Cmd.ExecuteScalar());
                }
                catch
                {
                }
                Cn.Close();

                // Example: three existing rows give 3 >= 3, so the message is written and the
                // response ends.
                if (cnt >= 3)
                {
                    Response.Write("Only 3 projects are allowed in the trial version.");
                    Response.End();
                }
            }

            // Runs on every request, including postbacks; for a new project _projectId is still 0
            // here.
            ShowCustomFields();
        }

        private void GetData()
        {
            Cn.Open();

            Cmd.CommandText = "SELECT * FROM crmProjects WHERE ProjectID=@ProjectID";
            Cmd.Parameters.AddWithValue("@ProjectID", _projectId);
            SqlDataReader reader = Cmd.ExecuteReader();
            if (reader.Read())
            {
                tbName.Text = reader["Name"].ToString();
                // The cast throws if IsClosed is DBNull.
                cbClosed.Checked = (Boolean)reader["IsClosed"];
                ddlAssignTo.SelectedValue = reader["AssignedToUserID"].ToString();
                tbValue.Text = reader["Value"].ToString();
                // A currency is selected only when Value is not null.
                if (!((reader["Value"]) is DBNull))
                {
                    ddlCurrency.SelectedValue = reader["ValueCurrency"].ToString();
                }
            }
            reader.Close();

            // Get Tags
            Cmd.Parameters.Clear();
            Cmd.CommandText =
                "SELECT crmTags.Name FROM crmTags INNER JOIN crmProjectTags ON crmProjectTags.TagID=crmTags.TagID " +
                "WHERE crmProjectTags.ProjectID=@ProjectID";
            Cmd.Parameters.AddWithValue("@ProjectID", _projectId);
            reader = Cmd.ExecuteReader();
            var sb = new StringBuilder();
            // comma starts empty and becomes ", " after the first tag; example: tags A and B give
            // "A, B".
            String comma = "";
            while (reader.Read())
            {
                sb.Append(comma);
                sb.Append(reader["Name"].ToString());
                comma = ", ";
            }
            reader.Close();
            tbTags.Text = sb.ToString();

            Cn.Close();
        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
            Project.DeleteProject(_projectId);
            Response.Redirect("Projects.aspx");
        }

        private void ShowCustomFields()
        {
            rptCustomFields.DataSource = CustomFields.GetFieldValues(Instance.CurrentInstanceID, _projectId, EntityType.Project, true);
            rptCustomFields.DataBind();
            rptCustomFields.Visible = rptCustomFields.Items.Count > 0;
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // IsValid includes the server-side unique-name check in cvldUnqueName_ServerValidate.
            if (!IsValid)
                return;

            // Empty text gives null; otherwise Decimal.Parse uses the culture set in
            // InitializeCulture.
            decimal? valueNumeric = tbValue.Text.Length > 0 ? Decimal.Parse(tbValue.Text) : (decimal?) null;

            if (_projectId == 0)
            {
                // The new ID replaces 0, so the links, custom fields, tags and assignment below
                // all target the new project.
                _projectId = Project.CreateProject(Cmd, Instance.CurrentInstanceID, tbName.Text.Trim(), valueNumeric, ddlCurrency.SelectedValue);

                if (!String.IsNullOrEmpty(Request.QueryString["CompanyID"]))
                    Project.AddCompanyToProject(_projectId, int.Parse(Request.QueryString["CompanyID"]));

                if (!String.IsNullOrEmpty(Request.QueryString["ContactID"]))
                    Project.AddContactToProject(_projectId, int.Parse(Request.QueryString["ContactID"]));
            }
            else
            {
                Project.UpdateProject(Cmd, _projectId, tbName.Text.Trim(), cbClosed.Checked,  valueNumeric, ddlCurrency.SelectedValue);
            }

            //save custom fields
            Dictionary<int, object> customFields = CustomFields.ReadCustomFieldsFromPostBack(Context, true);

            foreach (int fieldId in customFields.Keys)
            {
                BusinessLayer.CustomFields.SetFieldValue(_projectId,
                                  EntityType.Project,
                                  fieldId, customFields[fieldId]);
            }

            TagUtils.TagProject(tbTags.Text, Instance.CurrentInstanceID, _projectId);

            // An empty selection clears the assignee by passing null.
            Project.AssignProjectToUser(_projectId, ddlAssignTo.SelectedValue == "" ? (int?) null : int.Parse(ddlAssignTo.SelectedValue));

            Response.Redirect("ProjectView.aspx?ProjectID=" + _projectId);
        }

        protected void cvldUnqueName_ServerValidate(object source, ServerValidateEventArgs args)
        {
            // Excludes the current project so saving an unchanged name passes; new projects pass
            // null and are checked against every name in the instance.
            int? id = Project.GetProjectByName(Cmd, tbName.Text, Instance.CurrentInstanceID, _projectId == 0 ? (int?)null : _projectId);
            args.IsValid = !id.HasValue;
        }

        protected string RenderCustomFieldInput(object fieldType, object fieldId, object value)
        {
            return CustomFields.RenderCustomFieldInput(fieldType, fieldId, value, false, false);
        }
    }
}

/*
 * Shows a read-only print view of the project given by the ProjectID query value: its name in two
 * labels, a link to the assigned user and its custom fields. GetGeneralInfo filters by both
 * project and current instance, so a project from another instance leaves the labels at their
 * defaults.
 */
using System;
using System.Web;
using NorviNix;
using ZendeBex;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public partial class ProjectPrint : CRMPage
    {
        protected int _projectId;

        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing or non-numeric ProjectID makes int.Parse throw.
            _projectId = int.Parse(Request.QueryString["ProjectID"]);
            GetGeneralInfo();
            rptCustomFields.DataSource = CustomFields.GetFieldValues(Instance.CurrentInstanceID, _projectId, EntityType.Project, true);
            rptCustomFields.DataBind();
        }

        private void GetGeneralInfo()
        {
            Cn.Open();
            // Clears any earlier parameters so both parameters can be added to the shared command.
            Cmd.Parameters.Clear();
            Cmd.CommandText = @"SELECT crmProjects.*, crmUsers.UserName AS AssigneeUsername
                FROM crmProjects
                LEFT JOIN crmUsers ON crmUsers.UserID=crmProjects.AssignedToUserID
                WHERE ProjectID=@ProjectID AND crmProjects.InstanceID=@InstanceID";

            Cmd.Parameters.AddWithValue("@ProjectID", _projectId);
            Cmd.Parameters.AddWithValue("@InstanceID", Instance.CurrentInstanceID);
            var reader = Cmd.ExecuteReader();
            if (reader.Read())
            {
                var name = reader["Name"].ToString();
                lblName.Text = HttpUtility.HtmlEncode(name);
                lblName2.Text = HttpUtility.HtmlEncode(name);

                // The LEFT JOIN returns DBNull for an unassigned project; ToString gives "", so
                // the link stays untouched.
                if (reader["AssigneeUsername"].ToString()!="")
                {
                    lnkAssignedTo.InnerText = reader["AssigneeUsername"].ToString();
                    lnkAssignedTo.HRef = "ViewUser.aspx?UserID=" + reader["AssignedToUserID"];
                }

            }
            reader.Close();

          

            Cn.Close();
        }
        
    }
}

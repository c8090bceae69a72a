using System;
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
            _projectId = int.Parse(Request.QueryString["ProjectID"]);
            GetGeneralInfo();
            rptCustomFields.DataSource = CustomFields.GetFieldValues(Instance.CurrentInstanceID, _projectId, EntityType.Project, true);
            rptCustomFields.DataBind();
        }

        private void GetGeneralInfo()
        {
            Cn.Open();
            Cmd.Parameters.Clear();
            Cmd.CommandText = @"SELECT crmProjects.*, crmUsers.UserName AS AssigneeUsername
                FROM crmProjects
                LEFT JOIN crmUsers ON crmUsers.UserID=crmProjects.AssignedToUserID
                WHERE ProjectID=@ProjectID";

            Cmd.Parameters.AddWithValue("@ProjectID", _projectId);
            var reader = Cmd.ExecuteReader();
            if (reader.Read())
            {
                var name = reader["Name"].ToString();
                lblName.Text = name;
                lblName2.Text = name;

                if (reader["AssigneeUsername"].ToString()!="")
                {
                    lnkAssignedTo.InnerHtml = reader["AssigneeUsername"].ToString();
                    lnkAssignedTo.HRef = "ViewUser.aspx?UserID=" + reader["AssignedToUserID"];
                }

            }
            reader.Close();

          

            Cn.Close();
        }
        
    }
}

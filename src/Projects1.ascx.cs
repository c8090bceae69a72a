/*
 * Lists the projects linked to the parent company or contact, totals their Value column and lets
 * the user link another project chosen in the "inputAddProject" form field. GetProjects loads
 * DataSourceTable for the parent and calls DataBind, which sums the values, binds the repeater and
 * hides it when it is empty. btnAdd_Click adds the link and reloads through the same path.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public partial class Projects1 : CRMGridControl
    {
        protected decimal TotalValue;
        public override void DataBind()
        {
            // Reset before summing so rebinding does not add to an old total; example: values 100
            // and 250.5 give 350.5. The cast throws on a DBNull Value.
            TotalValue = 0;
            foreach (DataRow row in DataSourceTable.Rows)
                TotalValue += (Decimal)row["Value"];

            rptProjects.DataSource = DataSourceTable;
            rptProjects.DataBind();

            rptProjects.Visible = rptProjects.Items.Count > 0;

            // Binds the rest of the control after the repeater and the total are set.
            base.DataBind();
        }
        

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        public void GetProjects()
        {
            var cmd = new SqlCommand();
            cmd.Connection = new SqlConnection(DBUtils._connStr);

            // For any other EntityType, DataSourceTable keeps whatever it held before DataBind
            // runs.
            if (EntityType == EntityType.Company)
            {
                DataSourceTable = Project.GetProjectsSimple(cmd, Instance.CurrentInstanceID, EntityId.Value, 0);
            }
            else if (EntityType == EntityType.Contact)
            {
                DataSourceTable = Project.GetProjectsSimple(cmd, Instance.CurrentInstanceID, 0, EntityId.Value);
            }

            DataBind();
        }
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            // A non-empty value is taken as a project ID; int.Parse throws if it is not numeric.
            var id = Request.Form["inputAddProject"];

            if (String.IsNullOrEmpty(id))
                return;

            if (EntityType == EntityType.Company)
            {
                Project.AddCompanyToProject(int.Parse(id), EntityId.Value);
            }
            else if (EntityType == EntityType.Contact)
            {
                Project.AddContactToProject(int.Parse(id), EntityId.Value);
            }

            GetProjects();

            // Puts the hint text back after a successful add.
            tbAddNew.Text = "type for suggestions";
        }
    }
}

namespace ZendeBex
{
    public partial class Projects1
    {
        protected global::System.Web.UI.UpdatePanel updProjects;
        protected global::System.Web.UI.WebControls.TextBox tbAddNew;
        protected global::System.Web.UI.WebControls.Button btnAdd;
        protected global::System.Web.UI.WebControls.Repeater rptProjects;
    }
}

namespace ZendeBex
{
    public partial class ProjectPrint
    {
        protected global::System.Web.UI.WebControls.Label lblName;
        protected global::System.Web.UI.WebControls.Label lblName2;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkAssignedTo;
        protected global::System.Web.UI.WebControls.Repeater rptCustomFields;
    }
}

namespace ZendeBex
{
    public partial class ProjectEdit
    {
        protected global::System.Web.UI.WebControls.Label lblTitle;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow trRelated;
        protected global::System.Web.UI.WebControls.Label lblRelated;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rqvName;
        protected global::System.Web.UI.WebControls.TextBox tbName;
        protected global::System.Web.UI.WebControls.CustomValidator cvldUnqueName;
        protected global::ZendeBex.TagsTextBox tbTags;
        protected global::System.Web.UI.WebControls.TextBox tbValue;
        protected global::System.Web.UI.WebControls.DropDownList ddlCurrency;
        protected global::System.Web.UI.WebControls.CompareValidator cvValueValidator;
        protected global::System.Web.UI.WebControls.DropDownList ddlAssignTo;
        protected global::System.Web.UI.WebControls.CheckBox cbClosed;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
        protected global::System.Web.UI.WebControls.Button btnDelete;
        protected global::System.Web.UI.WebControls.Repeater rptCustomFields;
    }
}

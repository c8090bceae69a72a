namespace ZendeBex
{
    public partial class SendEmail
    {
        protected global::System.Web.UI.WebControls.Label lblDetails;
        protected global::System.Web.UI.WebControls.TextBox tbSubj;
        protected global::System.Web.UI.WebControls.TextBox tbBody;
        protected global::System.Web.UI.WebControls.FileUpload fileUpload;
        protected global::System.Web.UI.WebControls.Button btnSend;
        protected global::System.Web.UI.UpdatePanel updatePanel2;
        protected global::System.Web.UI.WebControls.Repeater rptRecipients;
        protected global::System.Web.UI.WebControls.TextBox tbAddNew;
        protected global::System.Web.UI.WebControls.Button btnAdd;
    }
}

namespace ZendeBex
{
    public partial class UserTextBox
    {
        protected global::System.Web.UI.WebControls.TextBox tbUserName;
        protected global::System.Web.UI.WebControls.HiddenField hiddenUserId;
    }
}

namespace ZendeBex
{
    public partial class Tasks
    {
        protected global::System.Web.UI.ScriptManagerProxy ScriptManagerProxy1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divAdd;
        protected global::System.Web.UI.UpdatePanel updatePanel1;
        protected global::System.Web.UI.WebControls.TextBox tbNewTask;
        protected global::System.Web.UI.WebControls.TextBox tbDueDate;
        protected global::System.Web.UI.WebControls.CheckBox cbSendReminder;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanProject;
        protected global::System.Web.UI.WebControls.DropDownList ddlProjects;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContactsCompanies;
        protected global::System.Web.UI.WebControls.DropDownList ddlUsers;
        protected global::System.Web.UI.WebControls.Button btnAddTask;
        protected global::System.Web.UI.UpdatePanel updatePanel2;
        protected global::System.Web.UI.WebControls.Repeater rptTasks;
        protected global::System.Web.UI.WebControls.Button btnShowClosed;
        protected global::System.Web.UI.WebControls.Button btnHideClosed;
        protected global::System.Web.UI.UpdatePanel UpdatePanel3;
        protected global::System.Web.UI.WebControls.TextBox tbEditedTaskText;
        protected global::System.Web.UI.WebControls.TextBox tbEditedTaskDate;
        protected global::System.Web.UI.WebControls.DropDownList ddlUsersEditTask;
        protected global::System.Web.UI.WebControls.HiddenField fldEditedTaskId;
        protected global::System.Web.UI.WebControls.Button btnEdit;
        protected global::System.Web.UI.WebControls.Button btnDelete;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divHelp;
    }
}

namespace ZendeBex
{
	public partial class Comments
	{
		protected global::System.Web.UI.UpdatePanel updatePanel4;
		protected global::System.Web.UI.WebControls.CheckBox cbHideSystem;
		protected global::System.Web.UI.WebControls.CheckBox cbSubscribe;
		protected global::System.Web.UI.WebControls.Repeater rptSubscribers;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkAddSubscriber;
		protected global::ZendeBex.UserTextBox tbUserAdd;
		protected global::System.Web.UI.WebControls.Button btnAddSubscriber;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl divAdd;
		protected global::System.Web.UI.UpdatePanel updatePanel1;
		protected global::System.Web.UI.WebControls.TextBox tbNewComment;
		protected global::System.Web.UI.WebControls.DropDownList ddlType;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl divProject;
		protected global::System.Web.UI.WebControls.DropDownList ddlProjects;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl divContactsCompanies;
		protected global::System.Web.UI.WebControls.TextBox tbDate;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl spanDemo;
		protected global::System.Web.UI.WebControls.FileUpload file1;
		protected global::ZendeBex.GoogleDocsPicker gdPicker;
		protected global::System.Web.UI.WebControls.CheckBox cbSendToEntity;
		protected global::System.Web.UI.WebControls.TextBox tbSubject;
		protected global::System.Web.UI.WebControls.CheckBox cbSetTask;
		protected global::System.Web.UI.WebControls.TextBox tbDueDate;
		protected global::System.Web.UI.WebControls.CheckBox cbSendReminder;
		protected global::System.Web.UI.WebControls.DropDownList ddlUsers;
		protected global::System.Web.UI.WebControls.Button btnAddCommentNoAttach;
		protected global::System.Web.UI.WebControls.Button btnAddCommentWithAttach;
		protected global::System.Web.UI.UpdatePanel updatePanelCommentsList;
		protected global::System.Web.UI.WebControls.Repeater rptComments;
		protected global::System.Web.UI.UpdatePanel UpdatePanel3;
		protected global::System.Web.UI.WebControls.TextBox tbEditedCommentText;
		protected global::System.Web.UI.WebControls.HiddenField fldEditedCommentId;
		protected global::System.Web.UI.WebControls.Button btnEdit;
		protected global::System.Web.UI.WebControls.Button btnDelete;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl divHelp;
	}
}

namespace ZendeBex
{
	public partial class ViewUser
	{
		protected global::System.Web.UI.WebControls.Label lblTitle;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkEdit;
		protected global::System.Web.UI.WebControls.Label lblEdit;
		protected global::System.Web.UI.WebControls.Label lblUsernameTitle;
		protected global::System.Web.UI.WebControls.Label lblUsername;
		protected global::System.Web.UI.WebControls.Label lblFirstNameTitle;
		protected global::System.Web.UI.WebControls.Label lblFirstName;
		protected global::System.Web.UI.WebControls.Label lblLastNameTitle;
		protected global::System.Web.UI.WebControls.Label lblLastName;
		protected global::System.Web.UI.WebControls.Label lblCompaniesCount;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkUserCompanies;
		protected global::System.Web.UI.WebControls.Label lblContactsCount;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkUserContacts;
		protected global::System.Web.UI.WebControls.Label lblProjectsCount;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkUserProjects;
		protected global::System.Web.UI.WebControls.Label lblEmailTitle;
		protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkEmail;
		protected global::System.Web.UI.WebControls.Label lblPhone;
		protected global::System.Web.UI.WebControls.Label lblPhoneValue;
		protected global::System.Web.UI.WebControls.Label lblLocation;
		protected global::System.Web.UI.WebControls.Label lblLocationValue;
		protected global::System.Web.UI.WebControls.Label lblNotesTitle;
		protected global::System.Web.UI.WebControls.Label lblNotes;
		protected global::System.Web.UI.WebControls.Label lblLastSeen;
		protected global::System.Web.UI.WebControls.Label lblLastSeenValue;
		protected global::System.Web.UI.WebControls.Label lblIP;
		protected global::System.Web.UI.WebControls.Label lblIPValue;
	}
}

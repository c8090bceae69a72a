using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ZendeBex
{
	public partial class ProjectView
	{
		protected Label lblName;
		protected HtmlGenericControl liComments;
		protected Label lblHistory;
		protected HtmlGenericControl liTasks;
		protected Label lblTasks;
		protected HtmlGenericControl liFiles;
		protected Label lblFiles;
		protected Comments Comments1;
		protected Tasks Tasks1;
		protected Files Files1;
		protected Label lblStatus;
		protected Label lblName2;
		protected Label lblTags;
		protected HtmlAnchor lnkAssignedTo;
		protected Label lblValue;
		protected Repeater rptCustomFields;
		protected UpdatePanel PanelProjectMembers;
		protected Label lblDetails;
		protected Repeater rptCompanies;
		protected Repeater rptContacts;
		protected TextBox tbAddNew;
		protected Button btnAdd;
	}
}

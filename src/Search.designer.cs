using System.Web.UI.WebControls;

namespace ZendeBex
{
	public partial class Search
	{
		protected TextBox tbSearch;
		protected Button btnSearch;
		protected Repeater rptCustomFields;
		protected DataGrid gridCompanies;
		protected DataGrid gridContacts;
	}
}

/*
 * Start page showing either recent comments or tasks, together with counts of companies, contacts,
 * leads and projects. The number of entries shown is kept in ViewState["EntriesShown"]. Every
 * rebind (new comment, task change, filter toggle) reuses that number, and "more" raises it by 20.
 * The "only mine" filter starts checked when the onlyAssignedToMe cookie exists.
 */
namespace ZendeBex
{
    using System;
    using System.Data.SqlClient;
    using ZendeBex.BusinessLayer;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
	using NorviNix;

    public class _Default : CRMPage
    {
		protected HtmlGenericControl liComments;
		protected Label lblHistory;
		protected HtmlGenericControl liTasks;
		protected Label lblTasks;
		protected UpdatePanel UpdatePanel2;
		protected CheckBox cbShowMine;
		protected Tasks Tasks1;
		protected Comments Comments1;
		protected UpdatePanel UpdatePanel1;
		protected LinkButton btnMore;

		protected void Page_Load(Object sender, EventArgs e)
		{
			// Tasks show when the Tasks key is present; otherwise comments do.
			Tasks1.Visible = Request.QueryString["Tasks"] != null;
			Comments1.Visible = !Tasks1.Visible;

			if (Comments1.Visible)
				liComments.Attributes["class"] = "active2";
			else
				liTasks.Attributes["class"] = "active2";
	
			//comments
			Comments1.RebindRequired += new Comments.RebindRequiredHandler(Comments1_RebindRequired);
			
			Tasks1.TasksRebind += new Tasks.TasksRebindHandler(Tasks1_TasksRebind);

			// The counts are fetched on every request, postbacks included.
			GetStats();
			if (!IsPostBack)
			{
				// Only the cookie's presence is checked; its value is ignored.
				if(Request.Cookies["onlyAssignedToMe"]!=null)
					cbShowMine.Checked = true;

				GetData(20);
			}							
		}

		private void Comments1_RebindRequired(Object sender)
		{
			//rebinds grid in case a new comment happened
			GetData((Int32)ViewState["EntriesShown"]);
		}

		#region Get history records from database

		// Bind grid with numberOfEntriesToShow top records
		private void GetData(Int32 numberOfEntriesToShow)
		{
			// Storing the count lets later postbacks rebind the same number of rows; after two
			// "more" clicks it is 60.
			ViewState["EntriesShown"] = numberOfEntriesToShow;
			Int32 rowsShown = 0;
			Cn.Open();
						
			if (Comments1.Visible)
				rowsShown = GetComments(numberOfEntriesToShow);
			else
				rowsShown = GetTasks(numberOfEntriesToShow);
					
			Cn.Close();

			// Fewer rows than requested means the list is exhausted: asking for 40 and getting 33
			// hides the button. Nothing here makes the button visible again.
			if (rowsShown < numberOfEntriesToShow)
				btnMore.Visible = false;
		}

		#endregion

		protected Int32 NumberOfProjects { get; private set; }
		protected Int32 NumberOfCompanies { get; private set; }
		protected Int32 NumberOfContacts { get; private set; }
		protected Int32 NumberOfLeads { get; private set; }

		private void GetStats()
		{
            NumberOfCompanies = Company.GetCompaniesCount(NorviNix.Instance.CurrentInstanceID, Cmd);
            NumberOfContacts = Contact.GetContactsCount(NorviNix.Instance.CurrentInstanceID, Cmd);
            NumberOfLeads = Contact.GetLeadsCount(NorviNix.Instance.CurrentInstanceID, Cmd);
            NumberOfProjects = Project.GetProjectsCount(NorviNix.Instance.CurrentInstanceID, Cmd);
		}

		#region Show hide

		private Int32 GetComments(Int32 numberOfCommentsToShow)
		{
			// When the box is checked, comments are limited to the current user; null means no
			// user filter.
			return Comments1.GetComments(numberOfCommentsToShow, cbShowMine.Checked ? (Int32?)CurrentUserID : null);
		}

		private Int32 GetTasks(Int32 numberOfTasksToShow)
		{
			return Tasks1.GetTasks(numberOfTasksToShow, cbShowMine.Checked, false);
		}
		#endregion

		protected void btnMore_Click(Object sender, EventArgs e)
		{
			// The value was stored by GetData on the first load, so the unboxing cast finds an
			// Int32.
			Int32 rowsShown = (Int32)ViewState["EntriesShown"];
			//show 20 more records
			GetData(rowsShown + 20);
		}


		protected void cbShowMine_CheckedChanged(Object sender, EventArgs e)
		{
			GetData((Int32)ViewState["EntriesShown"]);
		}

		private void Tasks1_TasksRebind(Object sender)
		{
			GetData((Int32)ViewState["EntriesShown"]);
		}
	}
}

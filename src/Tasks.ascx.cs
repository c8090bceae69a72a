/*
 * Shows and edits the task list of a project, contact or company identified by the base control's
 * EntityType and EntityId. GetTasks loads rows through BusinessLayer.Tasks, stores them in
 * DataSourceTable and rebinds the repeater. The add, edit, delete and show/hide-closed handlers
 * change data or the closed flag and then call it; all except add also raise TasksRebind. Whether
 * closed tasks are shown is carried across postbacks by the hide button's visibility and read back
 * in Page_Load. During binding, rows are grouped by due day, with a day header row on the first
 * task of each date.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Mail;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public partial class Tasks : CRMGridControl
    {
        /// <summary>
        /// Raised after a rebind only when GetTasks is called with fireEvent true and a handler is
        /// attached.
        /// </summary>
        public delegate void TasksRebindHandler(object sender);
        public event TasksRebindHandler TasksRebind;

        public bool ShowClosedBtnHidden { get; set; }

        private bool _showClosed;

        /// <summary>
        /// RunningDate is reset before binding so the first row starts a new day group, and again
        /// afterwards so a later bind does not inherit the last date.
        /// </summary>
        public override void DataBind()
        {
            RunningDate = DateTime.MinValue;
            rptTasks.DataSource = DataSourceTable;
            rptTasks.DataBind();
            RunningDate = DateTime.MinValue;

 	         base.DataBind();
        }

        public bool ShowClosed
        {
            get { return _showClosed; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            divAdd.Visible = !ReadOnly;
            //the hide button's visibility is kept in view state and tells whether closed tasks are shown
            _showClosed = btnHideClosed.Visible;
            // The show button appears only when closed tasks are hidden and the host has not set
            // ShowClosedBtnHidden.
            btnShowClosed.Visible = !ShowClosedBtnHidden && !_showClosed;
            divContactsCompanies.Visible = ShowAttachToContactOrCompany;
            spanProject.Visible = ShowAttachToProject;

            // The user list is refilled on every load and copied into the edit dialog's dropdown
            // so both offer the same users.
            User.FillUsersDropDown(ddlUsers);
            ddlUsers.CopyItems(ddlUsersEditTask);

            if (!IsPostBack)
                tbDueDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
        }

        protected void btnAddTask_Click(object sender, EventArgs e)
        {
            string taskText = tbNewTask.Text.Trim();
            DateTime? dueDate = null;
            // An empty date box leaves dueDate null; otherwise the text goes through
            // DateTime.Parse with the current culture.
            if (tbDueDate.Text.Length > 0)
                dueDate = DateTime.Parse(tbDueDate.Text);

            int? assignedToUserId = null;
            try
            {
                // UpdatePanel is driving me insane, it duplicates dropdown the unique name in POST events :(
                // thus we have to use Request.Form to pick one ans throw junk away...
                assignedToUserId = int.Parse(Request.Form[ddlUsers.UniqueID]);
                // A selection of 0 means unassigned and is stored as null; a missing or unparsable
                // value also leaves null through the empty catch.
                if (assignedToUserId == 0) assignedToUserId = null;
            }
            catch
            {
            }

            if (taskText != "")
            {
                // The task is linked to the entity this control shows. Its other links come from
                // ContactToAttachTo, CompanyToAttachTo or ProjectToAttachTo; for a contact the
                // company is null, and for a company the contact is null.
                if (EntityType == EntityType.Project)
                    BusinessLayer.Tasks.AddTask(ContactToAttachTo, CompanyToAttachTo, EntityId, User.CurrentUserID, taskText, dueDate, cbSendReminder.Checked, assignedToUserId);

                if (EntityType == EntityType.Contact)
                    BusinessLayer.Tasks.AddTask(EntityId, null, ProjectToAttachTo, User.CurrentUserID, taskText, dueDate, cbSendReminder.Checked, assignedToUserId);

                if (EntityType == EntityType.Company)
                    BusinessLayer.Tasks.AddTask(null, EntityId, ProjectToAttachTo, User.CurrentUserID, taskText, dueDate, cbSendReminder.Checked, assignedToUserId);
            }

            // The list is reloaded even when the text was empty and nothing was added.
            GetTasks();

            tbNewTask.Text = "";
            tbDueDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
            cbSendReminder.Checked = false;
        }

        public int GetTasks(int numberOfTasksToShow = 0,bool showMineOnly = false, bool fireEvent = false)
        {
            // showMineOnly passes the current user's id as a filter, otherwise null; ShowClosed
            // decides whether closed tasks are included.
            var dataTable = BusinessLayer.Tasks.GetTasks(EntityId, EntityType, numberOfTasksToShow, ShowClosed, showMineOnly ? (int?)User.CurrentUserID : null);

            DataSourceTable = dataTable;
            DataBind();

            if (this.TasksRebind != null & fireEvent) TasksRebind(this) ;

            // Returns the number of rows just bound.
            return dataTable.Rows.Count;
        }

        public string GetCssClassName(object isCompleted)
        {
            return Convert.ToBoolean(isCompleted) ? "grey linethrough" : "";
        }

        protected void rptTasks_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {           
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // A task without a due date is treated as DateTime.MaxValue, so undated tasks
                // share one day group.
                var dateObj = ((DataRowView)e.Item.DataItem)["DueDate"];
                if (dateObj is DBNull) dateObj = DateTime.MaxValue;
                DateTime dueDate = (DateTime)dateObj;

                dueDate = dueDate.Date; //for simplicity lets think of dates ONLY; we don't care about time here much

                // A header is shown only when the date differs from the previous row's. For
                // example, due dates D, D, D+1 show headers on the first and third rows.
                if (RunningDate != dueDate)
                {
                    RunningDate = dueDate;

                    var trDay = (e.Item.FindControl("trDay") as System.Web.UI.HtmlControls.HtmlTableRow);
                    trDay.Visible = true;

                    //is it overdue?
                    if (dueDate < DateTime.Now.Date)
                    {
                        trDay.Attributes.Add("class", "overdue");
                    }
                }
            }
        }

        protected void btnEdit_Click(object sender, EventArgs e)
        {
            // The hidden field carries the id of the task being edited or deleted.
            int taskId = int.Parse(fldEditedTaskId.Value);
            int? newOwnerUserId = null;
            try
            {
                // A parse failure leaves the owner null; a value of 0 is passed on unchanged here.
                newOwnerUserId = int.Parse(Request.Form[ddlUsersEditTask.UniqueID]);
            }
            catch { /*ignore*/}

            BusinessLayer.Tasks.UpdateTask(taskId, tbEditedTaskText.Text, tbEditedTaskDate.Text.Length > 0 ? DateTime.Parse(tbEditedTaskDate.Text) : (DateTime?)null, newOwnerUserId);
            GetTasks(0,false,true);
        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
            BusinessLayer.Tasks.DeleteTask(int.Parse(fldEditedTaskId.Value));
            GetTasks(0, false, true);
        }

        protected void btnShowClosed_Click(object sender, EventArgs e)
        {
            // _showClosed is set directly so the GetTasks call below already uses it. The button
            // visibility stores the choice in view state for the next Page_Load.
            _showClosed = true;
            btnHideClosed.Visible = true;

            btnShowClosed.Visible = false;
            GetTasks(0,false,true);
        }

        protected void btnHideClosed_Click(object sender, EventArgs e)
        {
            _showClosed = false;
            btnHideClosed.Visible = false;

            btnShowClosed.Visible = true;
            GetTasks(0,false,true);
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Set in PreRender, so a ReadOnly change made after Page_Load still takes effect.
            divHelp.Visible = !ReadOnly;
        }
    }
}

/*
 * Tests tasks on company, contact and project pages, the dashboard, the AJAX task service, the
 * iCalendar download and the reminder job. Tasks are inserted directly by InsertTask or added
 * through the Tasks and Comments user controls, whose field names carry the T and C prefixes.
 * Every task text starts with "TJ ", so Delete can remove tasks that are tied to no entity along
 * with those of the given company, contact or project. Each test ends by calling Delete in a
 * finally block.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeBex.Tests
{
	public class TasksTests
	{
		const string P = "ctl00$ContentPlaceHolder1$";
		/// <summary>
		/// Name prefix of fields inside the tasks user control on the content placeholder.
		/// </summary>
		const string T = P + "Tasks1$";
		/// <summary>
		/// Name prefix of fields inside the comments (notes) user control.
		/// </summary>
		const string C = P + "Comments1$";

		/// <summary>
		/// Like the other files' helpers, this takes the new id as the table's largest key after
		/// the insert, so it relies on no concurrent insert into that table.
		/// </summary>
		static int Insert(string sql, string table, string key, params (string name, object value)[] args)
		{
			Db.Exec(sql, args);
			return Convert.ToInt32(Db.Scalar("SELECT MAX(" + key + ") FROM " + table));
		}

		/// <summary>
		/// The creator is always the admin. Optional ids, the due date and the assignee left unset
		/// are passed as null parameters, and the three flags default to false.
		/// </summary>
		static int InsertTask(string text, int? companyId = null, int? contactId = null, DateTime? due = null, int? assignedTo = null,
			bool completed = false, bool sendReminder = false, bool reminderSent = false)
		{
			return Insert(@"INSERT INTO crmTasks (InstanceID, UserID, AssignedToUserID, CompanyID, ContactID, TaskText, DueDate, IsCompleted, SendReminder, ReminderSent)
				VALUES (0, @u, @a, @co, @ct, @t, @d, @done, @sr, @rs)", "crmTasks", "TaskID",
				("u", Crm.AdminId), ("a", assignedTo), ("co", companyId), ("ct", contactId), ("t", text), ("d", due), ("done", completed),
				("sr", sendReminder), ("rs", reminderSent));
		}

		// Removes the entities with their tasks, task comments and notes.
		static void Delete(int? companyId = null, int? contactId = null, int? projectId = null)
		{
			// Besides the given entities, the subquery matches any task whose text starts with "TJ
			// ", so tasks inserted without an entity are swept up too.
			const string tasks = "(SELECT TaskID FROM crmTasks WHERE CompanyID=@co OR ContactID=@ct OR ProjectID=@p OR TaskText LIKE 'TJ %')";
			// Absent ids are bound as -1, so that every parameter of the shared WHERE clauses has
			// a value.
			var args = new (string, object)[] { ("co", companyId ?? -1), ("ct", contactId ?? -1), ("p", projectId ?? -1) };
			// Task comments go first, because the subquery finds them through tasks that must
			// still exist.
			Db.Exec("DELETE FROM crmTaskComments WHERE TaskID IN " + tasks, args);
			Db.Exec("DELETE FROM crmTasks WHERE CompanyID=@co OR ContactID=@ct OR ProjectID=@p OR TaskText LIKE 'TJ %'", args);
			Db.Exec("DELETE FROM crmComments WHERE CompanyID=@co OR ContactID=@ct OR ProjectID=@p", args);
			// A project's link and view-history rows are deleted before the project row itself;
			// contacts and companies follow the same order.
			foreach (var t in new[] { "crmProjectCompanies", "crmProjectContacts", "crmProjectViewHistory", "crmProjects" })
				Db.Exec("DELETE FROM " + t + " WHERE ProjectID=@p", args);
			foreach (var t in new[] { "crmContactViewHistory", "crmContacts" })
				Db.Exec("DELETE FROM " + t + " WHERE ContactID=@ct", args);
			foreach (var t in new[] { "crmCompanyViewHistory", "crmCompanies" })
				Db.Exec("DELETE FROM " + t + " WHERE CompanyID=@co", args);
		}

		/// <summary>
		/// Reads one column of a task. Later tests use a null result to show that the task row is
		/// gone.
		/// </summary>
		static object TaskField(int taskId, string column) =>
			Db.Scalar("SELECT " + column + " FROM crmTasks WHERE TaskID=@id", ("id", taskId));

		[Fact]
		public void A_task_is_added_on_a_company_a_contact_and_a_project()
		{
			var b = Browser.SignIn();
			// The project is created through the helper in ProjectsTests.
			int companyId = Crm.InsertCompany(Browser.Unique("Taskco")), contactId = Crm.InsertContact("Tess", Browser.Unique("Task")), projectId = ProjectsTests.InsertProject(Browser.Unique("Taskproj"));
			try
			{
				string text = Browser.Unique("TJ call");
				// Tasks=1 opens the page with its task list shown.
				var p = b.Get("CompanyView.aspx?CompanyID=" + companyId + "&Tasks=1");
				p = b.Submit(p, T + "btnAddTask", (T + "tbNewTask", text), (T + "tbDueDate", "2030-01-02"), (T + "ddlUsers", Crm.AdminId.ToString()));
				Assert.Contains(text, p.Html);
				Assert.Contains("assigned to admin", p.Html);
				// Both the assignee and the creator must be the signed-in admin.
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmTasks WHERE CompanyID=@c AND TaskText=@t AND DueDate='2030-01-02' AND AssignedToUserID=@a AND UserID=@a",
					("c", companyId), ("t", text), ("a", Crm.AdminId))));

				text = Browser.Unique("TJ mail");
				p = b.Get("ContactView.aspx?ContactID=" + contactId + "&Tasks=1");
				// No user is chosen, so the task is stored without an assignee, as the query
				// checks.
				p = b.Submit(p, T + "btnAddTask", (T + "tbNewTask", text), (T + "tbDueDate", "2030-01-03"));
				Assert.Contains(text, p.Html);
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmTasks WHERE ContactID=@c AND TaskText=@t AND AssignedToUserID IS NULL",
					("c", contactId), ("t", text))));

				// on a project, regarding a company, without a due date
				text = Browser.Unique("TJ plan");
				p = b.Get("ProjectView.aspx?ProjectID=" + projectId + "&Tasks=1");
				// The task belongs to the project and names the company, and the page then links
				// to that company's task list.
				p = b.Submit(p, T + "btnAddTask", (T + "tbNewTask", text), (T + "tbDueDate", ""), ("inputAttachToCompany", companyId.ToString()));
				Assert.Contains(text, p.Html);
				Assert.Contains("CompanyView.aspx?CompanyID=" + companyId + "&Tasks=1", p.Html);
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmTasks WHERE ProjectID=@p AND CompanyID=@c AND TaskText=@t AND DueDate IS NULL",
					("p", projectId), ("c", companyId), ("t", text))));
			}
			finally { Delete(companyId, contactId, projectId); }
		}

		[Fact]
		public void A_note_is_turned_into_a_task_on_the_notes_project()
		{
			var b = Browser.SignIn();
			int companyId = Crm.InsertCompany(Browser.Unique("Noteco")), projectId = ProjectsTests.InsertProject(Browser.Unique("Noteproj"));
			// The project is linked to the company before the company page is opened.
			Db.Exec("INSERT INTO crmProjectCompanies (ProjectID, CompanyID) VALUES (@p, @c)", ("p", projectId), ("c", companyId));
			try
			{
				string text = Browser.Unique("TJ send the offer");
				var p = b.Get("CompanyView.aspx?CompanyID=" + companyId);
				// A note posted with cbSetTask ticked also creates a task carrying the chosen
				// project, due date and assignee.
				p = b.Submit(p, C + "btnAddCommentNoAttach", (C + "tbNewComment", text), (C + "cbSetTask", "on"), (C + "tbDueDate", "2030-02-03"),
					(C + "ddlProjects", projectId.ToString()), (C + "ddlUsers", Crm.AdminId.ToString()));
				Assert.Contains(text, p.Html);

				// The unique text finds the task that the note created.
				int taskId = Convert.ToInt32(Db.Scalar("SELECT TaskID FROM crmTasks WHERE TaskText=@t", ("t", text)));
				Assert.Equal(companyId, Convert.ToInt32(TaskField(taskId, "CompanyID")));
				Assert.Equal(projectId, Convert.ToInt32(TaskField(taskId, "ProjectID")));
				Assert.Equal(Crm.AdminId, Convert.ToInt32(TaskField(taskId, "AssignedToUserID")));
				Assert.Equal(new DateTime(2030, 2, 3), Convert.ToDateTime(TaskField(taskId, "DueDate")));

				// The same task appears on the project's own task list.
				Assert.Contains(text, b.Get("ProjectView.aspx?ProjectID=" + projectId + "&Tasks=1").Html);
			}
			finally { Delete(companyId, null, projectId); }
		}

		[Fact]
		public void A_company_lists_its_contacts_tasks_and_closed_ones_only_on_request()
		{
			var b = Browser.SignIn();
			int companyId = Crm.InsertCompany(Browser.Unique("Listco"));
			int contactId = Crm.InsertContact("Tess", Browser.Unique("List"), companyId: companyId);
			string onContact = Browser.Unique("TJ task of the contact"), closed = Browser.Unique("TJ closed task"), elsewhere = Browser.Unique("TJ loose task");
			// One task is on a contact of the company, one is closed on the company itself, and
			// one is tied to nothing.
			InsertTask(onContact, contactId: contactId, due: new DateTime(2030, 1, 1));
			InsertTask(closed, companyId: companyId, due: new DateTime(2030, 1, 2), completed: true);
			InsertTask(elsewhere, due: new DateTime(2030, 1, 3));
			try
			{
				var p = b.Get("CompanyView.aspx?CompanyID=" + companyId + "&Tasks=1");
				// The company view lists its contacts' open tasks, linked to the contact's task
				// list, and leaves out the loose task.
				Assert.Contains(onContact, p.Html);
				Assert.Contains("ContactView.aspx?ContactID=" + contactId + "&Tasks=1", p.Html);
				Assert.DoesNotContain(closed, p.Html);
				Assert.DoesNotContain(elsewhere, p.Html);

				p = b.Submit(p, T + "btnShowClosed");
				Assert.Contains(onContact, p.Html);
				// Closed tasks are shown greyed and struck through.
				Assert.Matches("class=\"grey linethrough\">" + Regex.Escape(closed), p.Html);
				Assert.DoesNotContain(elsewhere, p.Html);

				// a task added meanwhile keeps the closed ones shown, with the button to hide them
				string added = Browser.Unique("TJ added task");
				p = b.Submit(p, T + "btnAddTask", (T + "tbNewTask", added));
				Assert.Contains(added, p.Html);
				Assert.Contains(closed, p.Html);
				// The open list keeps the closed tasks shown, so the page offers the hide button
				// instead of the show button.
				Assert.DoesNotContain(T + "btnShowClosed", p.Html);

				p = b.Submit(p, T + "btnHideClosed");
				Assert.DoesNotContain(closed, p.Html);

				// the contact lists its own task only
				p = b.Get("ContactView.aspx?ContactID=" + contactId + "&Tasks=1");
				Assert.Contains(onContact, p.Html);
				// Even with closed tasks shown, the contact's page does not list the company's
				// closed task.
				Assert.DoesNotContain(closed, b.Submit(p, T + "btnShowClosed").Html);
			}
			finally { Delete(companyId, contactId); }
		}

		[Fact]
		public void The_task_list_heads_each_day_by_its_relative_name()
		{
			var b = Browser.SignIn();
			int companyId = Crm.InsertCompany(Browser.Unique("Dayco"));
			// The days are inserted out of order and at noon, so the expected headings show that
			// the page sorts by date.
			foreach (int day in new[] { 0, -1, 1, -3 })
				InsertTask(Browser.Unique("TJ day " + day), companyId, due: DateTime.Today.AddDays(day).AddHours(12));
			InsertTask(Browser.Unique("TJ undated"), companyId);
			try
			{
				string html = b.Get("CompanyView.aspx?CompanyID=" + companyId + "&Tasks=1").Html;
				// Collects the bold text of each day-heading row in page order.
				var heads = Regex.Matches(html, "<td colspan=\"2\"><b>([^<]*)</b></td>").Cast<Match>().Select(m => m.Groups[1].Value);
				// Offsets -3, -1, 0 and 1 give these four names in date order, and the undated
				// task comes last.
				Assert.Equal(new[] { "3 days ago", "Yesterday", "Today", "Tomorrow", "no due date" }, heads);
			}
			finally { Delete(companyId); }
		}

		[Fact]
		public void The_dashboard_lists_open_tasks_and_only_mine_on_request()
		{
			var b = Browser.SignIn();
			int companyId = Crm.InsertCompany(Browser.Unique("Dashco"));
			string mine = Browser.Unique("TJ mine"), nobodys = Browser.Unique("TJ unassigned"), done = Browser.Unique("TJ done");
			// long overdue, so they come first among the dashboard's 20
			InsertTask(mine, companyId, due: new DateTime(2000, 1, 1), assignedTo: Crm.AdminId);
			InsertTask(nobodys, companyId, due: new DateTime(2000, 1, 1));
			InsertTask(done, companyId, due: new DateTime(2000, 1, 1), assignedTo: Crm.AdminId, completed: true);
			try
			{
				var p = b.Get("Default.aspx?Tasks=1");
				Assert.Contains(mine, p.Html);
				Assert.Contains(nobodys, p.Html);
				Assert.DoesNotContain(done, p.Html);
				Assert.Contains("CompanyView.aspx?CompanyID=" + companyId + "&Tasks=1", p.Html);

				// The checkbox posts back on its own, with an empty event argument, and limits the
				// list to tasks assigned to the signed-in user.
				p = b.PostBack(p, P + "cbShowMine", "", (P + "cbShowMine", "on"));
				Assert.Contains(mine, p.Html);
				Assert.DoesNotContain(nobodys, p.Html);
				Assert.DoesNotContain(done, p.Html);
			}
			finally { Delete(companyId); }
		}

		[Fact]
		public void A_task_is_edited_marked_done_and_undone_and_deleted()
		{
			var b = Browser.SignIn();
			int companyId = Crm.InsertCompany(Browser.Unique("Editco"));
			string text = Browser.Unique("TJ draft"), edited = Browser.Unique("TJ final");
			int taskId = InsertTask(text, companyId, due: new DateTime(2030, 5, 5));
			try
			{
				var p = b.Get("CompanyView.aspx?CompanyID=" + companyId + "&Tasks=1");
				// The hidden field names the task. The text, date and assignee replace the stored
				// ones.
				p = b.Submit(p, T + "btnEdit", (T + "fldEditedTaskId", taskId.ToString()), (T + "tbEditedTaskText", edited),
					(T + "tbEditedTaskDate", "2030-06-06"), (T + "ddlUsersEditTask", Crm.AdminId.ToString()));
				Assert.Contains(edited, p.Html);
				Assert.DoesNotContain(text, p.Html);
				Assert.Equal(new DateTime(2030, 6, 6), Convert.ToDateTime(TaskField(taskId, "DueDate")));
				Assert.Equal(Crm.AdminId, Convert.ToInt32(TaskField(taskId, "AssignedToUserID")));

				// a cleared due date leaves the task without one
				p = b.Submit(p, T + "btnEdit", (T + "fldEditedTaskId", taskId.ToString()), (T + "tbEditedTaskText", edited), (T + "tbEditedTaskDate", ""));
				Assert.Contains(edited, p.Html);
				Assert.Null(TaskField(taskId, "DueDate"));

				// Raw posts JSON to the web service. A completed task drops out of the default
				// task list.
				b.Raw("POST", "AjaxWebService.asmx/CompleteTask", "{\"taskId\":" + taskId + ",\"isCompleted\":true}", "application/json");
				Assert.True(Convert.ToBoolean(TaskField(taskId, "IsCompleted")));
				Assert.DoesNotContain(edited, b.Get("CompanyView.aspx?CompanyID=" + companyId + "&Tasks=1").Html);

				// Setting the flag back to false puts the task back on the list.
				b.Raw("POST", "AjaxWebService.asmx/CompleteTask", "{\"taskId\":" + taskId + ",\"isCompleted\":false}", "application/json");
				Assert.False(Convert.ToBoolean(TaskField(taskId, "IsCompleted")));
				p = b.Get("CompanyView.aspx?CompanyID=" + companyId + "&Tasks=1");
				Assert.Contains(edited, p.Html);

				// deleting takes the task's comments with it
				Db.Exec("INSERT INTO crmTaskComments (TaskID, UserID, Body) VALUES (@t, @u, 'a comment')", ("t", taskId), ("u", Crm.AdminId));
				p = b.Submit(p, T + "btnDelete", (T + "fldEditedTaskId", taskId.ToString()));
				Assert.DoesNotContain(edited, p.Html);
				// A null result means the task row no longer exists.
				Assert.Null(TaskField(taskId, "TaskID"));
				Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmTaskComments WHERE TaskID=@t", ("t", taskId))));
			}
			finally { Delete(companyId); }
		}

		[Fact]
		public void A_task_is_commented_and_its_comments_read()
		{
			var b = Browser.SignIn();
			int companyId = Crm.InsertCompany(Browser.Unique("Commentco"));
			int taskId = InsertTask(Browser.Unique("TJ discuss"), companyId);
			try
			{
				// The first body holds escaped quotes, so the returned JSON must escape them the
				// same way.
				b.Raw("POST", "AjaxWebService.asmx/AddTaskComment", "{\"taskId\":" + taskId + ",\"body\":\"first, \\\"quoted\\\"\"}", "application/json");
				b.Raw("POST", "AjaxWebService.asmx/AddTaskComment", "{\"taskId\":" + taskId + ",\"body\":\"second\"}", "application/json");

				string json = b.Raw("POST", "AjaxWebService.asmx/getTaskComments", "{\"taskId\":" + taskId + "}", "application/json");
				// Both comments come back, each attributed to admin.
				Assert.Equal(2, Regex.Matches(json, "\"CommentID\":").Count);
				Assert.Equal(2, Regex.Matches(json, "\"Username\":\"admin\"").Count);
				// Dates are serialised in the \/Date(...)\/ JSON form.
				Assert.Contains("\"Date\":\"\\/Date(", json);
				int first = json.IndexOf("\"Body\":\"first, \\\"quoted\\\"\""), second = json.IndexOf("\"Body\":\"second\"");
				// The first comment must come before the second, and not at the very start of the
				// JSON. The JSON is passed as the failure message.
				Assert.True(first > 0 && second > first, json);
				// The comments are stored under the signed-in admin's user id.
				Assert.Equal(Crm.AdminId, Convert.ToInt32(Db.Scalar("SELECT MAX(UserID) FROM crmTaskComments WHERE TaskID=@t", ("t", taskId))));
			}
			finally { Delete(companyId); }
		}

		[Fact]
		public void A_task_is_downloaded_as_iCalendar()
		{
			var b = Browser.SignIn();
			int companyId = Crm.InsertCompany(Browser.Unique("Icalco"));
			string text = Browser.Unique("TJ meet");
			int taskId = InsertTask(text, companyId, due: new DateTime(2030, 7, 8));
			try
			{
				Assert.Contains("GetICalendarTask.ashx?TaskID=" + taskId, b.Get("CompanyView.aspx?CompanyID=" + companyId + "&Tasks=1").Html);

				string ics = b.Get("GetICalendarTask.ashx?TaskID=" + taskId).Html;
				// A due date with no time is expected at 18:00 local time, in UTC, as
				// yyyyMMddTHHmm00Z. With a UTC+2 clock, for example, 18:00 becomes 16:00 and the
				// value reads 20300708T160000Z.
				string due = new DateTime(2030, 7, 8, 18, 0, 0).ToUniversalTime().ToString("yyyyMMdd'T'HHmm'00Z'");
				Assert.StartsWith("BEGIN:VCALENDAR", ics);
				Assert.Contains("BEGIN:VEVENT", ics);
				// The same time is used for the event's start and for the to-do's due date.
				Assert.Contains("DTSTART:" + due, ics);
				Assert.Contains("SUMMARY:" + text, ics);
				Assert.Contains("BEGIN:VTODO", ics);
				Assert.Contains("DUE:" + due, ics);
				Assert.EndsWith("END:VCALENDAR", ics.TrimEnd());

				// a task without a due date gives no event
				var undated = b.Get("GetICalendarTask.ashx?TaskID=" + InsertTask(Browser.Unique("TJ someday"), companyId));
				Assert.Equal(200, undated.Status);
				// The undated task still answers 200, but with an empty body.
				Assert.Equal("", undated.Html);
			}
			finally { Delete(companyId); }
		}

		[Fact]
		public void A_due_task_is_reminded_once_to_its_assignee_or_else_its_creator()
		{
			var b = Browser.SignIn();
			// The reminder mails go to the local mail server on port 2525.
			b.Submit(b.Get("AdminSettings.aspx"), P + "btnSave", (P + "tbFrom", "crm@localhost.test"), (P + "tbSMTPServer", "127.0.0.1"), (P + "tbSMTPPort", "2525"));

			int companyId = Crm.InsertCompany(Browser.Unique("Remindco"));
			// Tasks that fell due yesterday are overdue whenever the job runs today.
			DateTime yesterday = DateTime.Today.AddDays(-1);
			string assigned = Browser.Unique("TJ due assigned"), unassigned = Browser.Unique("TJ due unassigned");
			// One reminder task has an assignee and the other has none; both were created by the
			// admin, so both mails should go to the admin.
			int assignedId = InsertTask(assigned, companyId, due: yesterday, assignedTo: Crm.AdminId, sendReminder: true);
			int unassignedId = InsertTask(unassigned, companyId, due: yesterday, sendReminder: true);
			// Four tasks that must not be reminded: one not yet due, one without the reminder
			// flag, one completed, and one already reminded.
			var silent = new[]
			{
				InsertTask(Browser.Unique("TJ not due"), companyId, due: DateTime.Today.AddDays(2), assignedTo: Crm.AdminId, sendReminder: true),
				InsertTask(Browser.Unique("TJ no reminder"), companyId, due: yesterday, assignedTo: Crm.AdminId),
				InsertTask(Browser.Unique("TJ done"), companyId, due: yesterday, assignedTo: Crm.AdminId, completed: true, sendReminder: true),
				InsertTask(Browser.Unique("TJ already reminded"), companyId, due: yesterday, assignedTo: Crm.AdminId, sendReminder: true, reminderSent: true),
			};
			// Their texts are read now, so the mails can be searched for them below.
			var silentTexts = silent.Select(id => (string)TaskField(id, "TaskText")).ToArray();
			try
			{
				// the job runs every minute; wait at most 90 s for both mails
				string[] mails = null;
				// The loop polls the mail sink once a second, up to 90 times, and stops early once
				// both reminders have arrived.
				for (int i = 0; i < 90; i++)
				{
					mails = MailSink.Messages();
					if (mails.Any(m => m.Contains(assigned)) && mails.Any(m => m.Contains(unassigned)))
						break;
					System.Threading.Thread.Sleep(1000);
				}
				// The expected To header uses the admin's stored address.
				string to = "To: " + Db.Scalar("SELECT Email FROM crmUsers WHERE UserID=@u", ("u", Crm.AdminId));
				// Single requires exactly one reminder for the assigned task, which shows it was
				// sent only once. Line endings are normalised before the body is located.
				string mail = mails.Single(m => m.Contains("Subject: Task reminder: " + assigned)).Replace("\r\n", "\n");
				Assert.Contains(to, mail);
				// The body follows the first blank line and is Base64 split over lines, so the
				// line breaks are removed before decoding.
				string body = Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\n\n") + 2).Replace("\n", "")));
				Assert.Contains("CompanyView.aspx?CompanyID=" + companyId + "&Tasks=1", body);
				// The unassigned task's reminder goes to its creator, the admin.
				Assert.Single(mails, m => m.Contains("Subject: Task reminder: " + unassigned) && m.Contains(to));
				Assert.True(Convert.ToBoolean(TaskField(assignedId, "ReminderSent")));
				Assert.True(Convert.ToBoolean(TaskField(unassignedId, "ReminderSent")));

				// No mail may mention any of the four silent tasks.
				foreach (string text in silentTexts)
					Assert.DoesNotContain(mails, m => m.Contains(text));
				// The not-due task and the one without a reminder must stay marked as not sent.
				Assert.False(Convert.ToBoolean(TaskField(silent[0], "ReminderSent")));
				Assert.False(Convert.ToBoolean(TaskField(silent[1], "ReminderSent")));
			}
			finally { Delete(companyId); }
		}
	}
}

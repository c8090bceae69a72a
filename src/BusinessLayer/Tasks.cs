/*
 * Stores and reads CRM tasks and their comments in SQL Server, scoped to an instance, and runs a
 * background reminder job. Page code calls AddTask, GetTasks, UpdateTask, CompleteTask and
 * DeleteTask, and the comment methods work on the same TaskID values. StartReminderJob sets up a
 * one-minute timer. Its callback walks each non-expired instance and calls SendReminders, which
 * marks every due task as reminded and mails its assignee or, failing that, its creator. The
 * static timer and in-progress flag are shared by all callers, so Start and Stop act on a single
 * job for the whole process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using NorviNix;
using Dapper;

namespace ZendeBex.BusinessLayer
{
	public static class Tasks
	{
		/// <summary>
		/// Null while no job runs; StartReminderJob and StopReminderJob keep that true.
		/// </summary>
		private static Timer _reminderTimer = null;

		/// <summary>
		/// True only while OnTimer is inside a run; it is cleared in that method's finally block.
		/// </summary>
		private static bool _reminderJobInProgress = false;

		/// <summary>
		/// Inserts an open task with no reminder sent yet. A userId of 0 and each null optional ID
		/// are stored as NULL, so the task can be linked to any mix of contact, company and
		/// project.
		/// </summary>
		public static void AddTask(int? contactId, int? companyId, int? projectId, int userId, string text, DateTime? dueDate, bool sendReminder, int? assignedToUserId)
		{
			var cmd = DBUtils.GetNewCommandObject();
			cmd.Connection.Open();

			cmd.CommandText = @"INSERT INTO crmTasks (InstanceID, UserID, AssignedToUserID, CompanyID, ContactID, ProjectID, TaskText, DueDate, IsCompleted, SendReminder, ReminderSent)
				VALUES (@InstanceID, @UserID, @AssignedToUserID, @CompanyID, @ContactID, @ProjectID, @TaskText, @DueDate, 0, @SendReminder, 0)";
			// The instance comes from the current request's instance, not from a parameter.
			cmd.Parameters.AddWithValue("@InstanceID", Instance.CurrentInstanceID);
			cmd.Parameters.AddWithValue("@UserID", userId == 0 ? DBNull.Value : (object)userId);
			cmd.Parameters.AddWithValue("@AssignedToUserID", assignedToUserId == null ? DBNull.Value : (object)assignedToUserId.Value);
			cmd.Parameters.AddWithValue("@CompanyID", companyId == null ? DBNull.Value : (object)companyId.Value);
			cmd.Parameters.AddWithValue("@ContactID", contactId == null ? DBNull.Value : (object)contactId.Value);
			cmd.Parameters.AddWithValue("@ProjectID", projectId == null ? DBNull.Value : (object)projectId.Value);
			cmd.Parameters.AddWithValue("@TaskText", text);
			cmd.Parameters.AddWithValue("@DueDate", dueDate == null ? DBNull.Value : (object)dueDate.Value);
			cmd.Parameters.AddWithValue("@SendReminder", sendReminder);

			cmd.ExecuteNonQuery();

			cmd.Connection.Close();
		}

		/// <summary>
		/// Builds one SELECT by appending conditions to a base query, then loads every row into a
		/// DataTable. A numberOfTasksToShow of 0 or less returns all rows, and 5 yields SELECT TOP
		/// 5. Each filter is added only when its argument is set, and all of them are ANDed onto
		/// the instance condition.
		/// </summary>
		public static DataTable GetTasks(int? entityId, EntityType entityType, int numberOfTasksToShow, bool showClosed, int? assignedToUserId)
		{
			var cmd = DBUtils.GetNewCommandObject();

			string TOPstring = numberOfTasksToShow > 0 ? " TOP " + numberOfTasksToShow : "";

			int instanceId = Instance.CurrentInstanceID;

			// A task on a contact shows the contact's company, as notes do.
			cmd.CommandText = @"SELECT " + TOPstring + @" crmTasks.TaskID, crmTasks.TaskText, crmTasks.DueDate, crmTasks.IsCompleted, crmTasks.AssignedToUserID,
				crmUsers.UserName as AssignedToUserName, crmUsers.FirstName as AssignedToFirstName, crmUsers.LastName as AssignedToLastName,
				crmContacts.ContactID, crmContacts.FirstName, crmContacts.LastName, crmCompanies.CompanyID, crmCompanies.Name as CompanyName,
				crmProjects.ProjectID, crmProjects.Name as ProjectName
				FROM crmTasks
				LEFT OUTER JOIN crmUsers ON crmUsers.UserID = crmTasks.AssignedToUserID
				LEFT OUTER JOIN crmContacts ON crmContacts.ContactID = crmTasks.ContactID
				LEFT OUTER JOIN crmCompanies ON crmCompanies.CompanyID = ISNULL(crmTasks.CompanyID, crmContacts.CompanyID)
				LEFT OUTER JOIN crmProjects ON crmProjects.ProjectID = crmTasks.ProjectID
				WHERE (crmTasks.InstanceID=@InstanceID) ";
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);

			//this happens only in Company/Contact/Project views - add filters
			if (entityId != null)
			{
				// A company's list also takes in tasks that are linked only to one of its
				// contacts.
				if (entityType == EntityType.Company)
					cmd.CommandText += " AND (crmTasks.CompanyID=@EntityID OR crmTasks.ContactID IN (SELECT ContactID FROM crmContacts WHERE CompanyID=@EntityID)) ";
				if (entityType == EntityType.Contact)
					cmd.CommandText += " AND crmTasks.ContactID=@EntityID ";
				if (entityType == EntityType.Project)
					cmd.CommandText += " AND crmTasks.ProjectID=@EntityID ";
				cmd.Parameters.AddWithValue("@EntityID", entityId.Value);
			}

			if (!showClosed)
				cmd.CommandText += " AND crmTasks.IsCompleted=0 ";

			// Restricts the list to one assignee; tasks with no assignee drop out when this is
			// set.
			if (assignedToUserId != null)
			{
				cmd.CommandText += " AND crmTasks.AssignedToUserID=@AssignedToUserID ";
				cmd.Parameters.AddWithValue("@AssignedToUserID", assignedToUserId.Value);
			}

			// non-admins see only tasks on entities assigned to them or that they subscribe to
			if (Settings.GetParticularInstanceSettingsObject(instanceId).ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
			{
				// This tests the joined rows, so a task on a contact also passes through that
				// contact's company, which the ISNULL join above supplies.
				cmd.CommandText += @" AND (crmCompanies.AssignedToUserID=@CurrUserID OR crmCompanies.CompanyID IN (SELECT CompanyID FROM crmCompanySubscribers WHERE UserID=@CurrUserID)
							OR crmContacts.AssignedToUserID=@CurrUserID OR crmContacts.ContactID IN (SELECT ContactID FROM crmContactSubscribers WHERE UserID=@CurrUserID)
							OR crmProjects.AssignedToUserID=@CurrUserID OR crmProjects.ProjectID IN (SELECT ProjectID FROM crmProjectSubscribers WHERE UserID=@CurrUserID)
						) ";
				cmd.Parameters.AddWithValue("@CurrUserID", User.CurrentUserID);
			}

			// Earliest due first (the list is grouped by day), tasks without a due date last.
			cmd.CommandText += " ORDER BY CASE WHEN crmTasks.DueDate IS NULL THEN 1 ELSE 0 END, crmTasks.DueDate, crmTasks.TaskID";

			// Example of the ordering above: tasks due on the 3rd, on no date and on the 1st come
			// back as the 1st, the 3rd, then the undated one, with ties broken by TaskID.
			cmd.Connection.Open();
			SqlDataReader reader = cmd.ExecuteReader();
			DataTable table = new DataTable();
			table.Load(reader);
			reader.Close();
			cmd.Connection.Close();

			return table;
		}

		/// <summary>
		/// Text and due date are always overwritten, so a null dueDate clears the date. A null
		/// newOwnerUserId keeps the current assignee through ISNULL.
		/// </summary>
		public static void UpdateTask(int taskId, string text, DateTime? dueDate, int? newOwnerUserId)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				conn.Execute(@"UPDATE crmTasks SET TaskText=@TaskText, DueDate=@DueDate, AssignedToUserID=ISNULL(@AssignedToUserID, AssignedToUserID)
					WHERE TaskID=@TaskID",
					new { TaskID = taskId, TaskText = text, DueDate = dueDate, AssignedToUserID = newOwnerUserId });
			}
		}

		/// <summary>
		/// The task's comments are removed before the task, so no comment is left pointing at a
		/// deleted TaskID.
		/// </summary>
		public static void DeleteTask(int taskId)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				conn.Execute("DELETE FROM crmTaskComments WHERE TaskID=@TaskID", new { TaskID = taskId });
				conn.Execute("DELETE FROM crmTasks WHERE TaskID=@TaskID", new { TaskID = taskId });
			}
		}

		/// <summary>
		/// Sets IsCompleted to the given value, so the same call also reopens a task. ReminderSent
		/// is left as it is, so a reopened task that was already reminded is not reminded again.
		/// </summary>
		public static void CompleteTask(int taskId, bool isCompleted)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				conn.Execute("UPDATE crmTasks SET IsCompleted=@IsCompleted WHERE TaskID=@TaskID",
					new { TaskID = taskId, IsCompleted = isCompleted });
			}
		}

		/// <summary>
		/// The left join keeps comments whose user row is missing, with a null Username. Dapper
		/// maps the columns to TaskComment by name, and the oldest CommentID comes first.
		/// </summary>
		public static List<TaskComment> GetCommentsForTask(int taskId)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				return conn.Query<TaskComment>(@"SELECT crmTaskComments.CommentID, crmTaskComments.TaskID, crmTaskComments.UserID, crmUsers.UserName as Username,
					crmTaskComments.Body, crmTaskComments.[Date]
					FROM crmTaskComments
					LEFT OUTER JOIN crmUsers ON crmUsers.UserID = crmTaskComments.UserID
					WHERE crmTaskComments.TaskID=@TaskID
					ORDER BY crmTaskComments.CommentID",
					new { TaskID = taskId }).ToList();
			}
		}

		/// <summary>
		/// A userId of 0 is stored as NULL, and the timestamp comes from
		/// VariousUtils.GetCurrTime().
		/// </summary>
		public static void AddCommentToTask(int taskId, int userId, string body)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				conn.Execute("INSERT INTO crmTaskComments (TaskID, UserID, Body, [Date]) VALUES (@TaskID, @UserID, @Body, @Date)",
					new { TaskID = taskId, UserID = userId == 0 ? (int?)null : userId, Body = body, Date = VariousUtils.GetCurrTime() });
			}
		}

		#region reminder job
		/// <summary>
		/// Stopping first means a second call replaces the timer instead of leaving two running.
		/// The first tick comes one minute after the start, then one every minute.
		/// </summary>
		public static void StartReminderJob()
		{
			StopReminderJob();
			TimeSpan oneMin = TimeSpan.FromMinutes(1);
			_reminderTimer = new Timer(OnTimer, null, oneMin, oneMin);
		}

		public static void StopReminderJob()
		{
			if (_reminderTimer != null)
			{
				// Change to Infinite stops further ticks before the timer is disposed. Setting the
				// field to null lets Stop be called again and lets Start create a new timer.
				_reminderTimer.Change(Timeout.Infinite, Timeout.Infinite);
				_reminderTimer.Dispose();
				_reminderTimer = null;
			}
		}

		/// <summary>
		/// Timer callback, run on a thread-pool thread. The lock on the Tasks type lets only one
		/// run proceed at a time, and an overlapping tick waits for it.
		/// </summary>
		private static void OnTimer(object state)
		{
			lock (typeof(Tasks))
			{
				if (_reminderJobInProgress)
					return;
				_reminderJobInProgress = true;
				try
				{
					foreach (int instanceId in Instance.GetInstanceIDs())
					{
						if (Instance.IsInstanceExpired(instanceId)) //trial expired
							continue;
						// Each instance has its own try/catch, so a failure in one is logged and
						// the loop moves on to the next.
						try
						{
							SendReminders(instanceId);
						}
						catch (Exception ex)
						{
							ExceptionHandler.LogException("Error sending task reminders for the instance " + instanceId, ex);
						}
					}
				}
				catch (Exception ex)
				{
					// Catches failures outside the per-instance block, such as reading the
					// instance list.
					ExceptionHandler.LogException("Error sending task reminders", ex);
				}
				finally
				{
					// Cleared in finally, so a thrown error cannot leave the flag set and block
					// every later tick.
					_reminderJobInProgress = false;
				}
			}
		}

		/// <summary>
		/// A task is due when reminders are on, none has been sent, it is open, and its due date is
		/// at or before the instance's current time; a task with no due date never matches. The
		/// address is the assignee's email, or the creator's when no one is assigned.
		/// </summary>
		private static void SendReminders(int instanceId)
		{
			var cmd = DBUtils.GetNewCommandObject();
			cmd.Connection.Open();

			cmd.CommandText = @"SELECT crmTasks.TaskID, crmTasks.TaskText, crmTasks.DueDate, crmTasks.ContactID, crmTasks.CompanyID, crmTasks.ProjectID, crmUsers.Email
				FROM crmTasks
				LEFT OUTER JOIN crmUsers ON crmUsers.UserID = ISNULL(crmTasks.AssignedToUserID, crmTasks.UserID)
				WHERE crmTasks.InstanceID=@InstanceID AND crmTasks.SendReminder=1 AND crmTasks.ReminderSent=0 AND crmTasks.IsCompleted=0
				AND crmTasks.DueDate<=@Now";
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);
			cmd.Parameters.AddWithValue("@Now", VariousUtils.GetCurrTime(instanceId));
			// All rows are loaded and the reader closed first, so the same command and connection
			// can then run the updates.
			SqlDataReader reader = cmd.ExecuteReader();
			DataTable table = new DataTable();
			table.Load(reader);
			reader.Close();

			cmd.CommandText = "UPDATE crmTasks SET ReminderSent=1 WHERE TaskID=@TaskID";
			foreach (DataRow row in table.Rows)
			{
				//mark first, so a task is never reminded twice
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("@TaskID", row["TaskID"]);
				// If the mail send below throws, this task stays marked and the exception ends the
				// loop. Rows not yet reached keep ReminderSent=0 and are picked up on a later
				// tick.
				cmd.ExecuteNonQuery();

				string email = row["Email"].ToString();
				// A user without an email still has the task marked, so no mail ever goes out for
				// it.
				if (email == "")
					continue;

				string entityLink;
				// The link target prefers the contact, then the company, then the project.
				if (row["ContactID"] != DBNull.Value)
					entityLink = "ContactView.aspx?ContactID=" + row["ContactID"] + "&Tasks=1";
				else if (row["CompanyID"] != DBNull.Value)
					entityLink = "CompanyView.aspx?CompanyID=" + row["CompanyID"] + "&Tasks=1";
				else
					entityLink = "ProjectView.aspx?ProjectID=" + row["ProjectID"] + "&Tasks=1";
				entityLink = VariousUtils.GetApplicationURL(instanceId) + "/" + entityLink; //absolute link

				string text = row["TaskText"].ToString();
				// Example: a 150-character text gives its first 100 characters plus "..." as the
				// subject.
				string subj = "Task reminder: " + (text.Length > 100 ? text.Substring(0, 100) + "..." : text);
				string msgBody = $"Task due {Convert.ToDateTime(row["DueDate"]):yyyy-MM-dd}:\n{text}\n\nTo view the task please visit: {entityLink}";

				SendMail.Send(new[] { email }, subj, msgBody, null, null, instanceId);
			}

			cmd.Connection.Close();
		}
		#endregion
	}
}

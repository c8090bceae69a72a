/*
 * Static data-access routines for project rows in crmProjects and the comment, task, link, tag,
 * view-history and subscriber rows tied to them, run as plain SQL. Methods that take a caller's
 * SqlCommand open its connection only if it was closed, clear its parameters before and after use,
 * and close it only if they opened it. A caller can therefore chain several of them on one open
 * connection. The other methods build their own command or connection from DBUtils. CreateProject
 * also records a system comment through Comments after its insert.
 */
using System;
using System.Linq;
using System.Web;
using Dapper;
using System.Data;
using System.Data.SqlClient;
using NorviNix;

namespace ZendeBex.BusinessLayer
{
	/// <summary>
	/// Holds a name and an ID. None of the static methods below read or write these two fields.
	/// </summary>
	public class Project
	{
		public string Name;
		public int ProjectID;

		/// <summary>
		/// Removes a project and its dependent rows with nine DELETE statements on one connection.
		/// The crmProjects row goes last, after every row that refers to it.
		/// </summary>
		public static void DeleteProject(int projectId)
		{
			using (var cmd = DBUtils.GetNewCommandObject())
			using (cmd.Connection)
			{
				cmd.Connection.Open();

				//delete comments
				cmd.CommandText = "DELETE FROM crmComments WHERE ProjectID=" + projectId + " AND CompanyID IS NULL AND ContactID IS NULL";
				cmd.ExecuteNonQuery();

				//delete task comments
				cmd.CommandText = "DELETE FROM crmTaskComments WHERE TaskID IN (SELECT TaskID FROM crmTasks WHERE ProjectID=" + projectId + " AND CompanyID IS NULL AND ContactID IS NULL)";
				cmd.ExecuteNonQuery();

				//delete tasks
				cmd.CommandText = "DELETE FROM crmTasks WHERE ProjectID=" + projectId + " AND CompanyID IS NULL AND ContactID IS NULL";
				cmd.ExecuteNonQuery();

				//delete company links
				cmd.CommandText = "DELETE FROM crmProjectCompanies WHERE ProjectID=" + projectId;
				cmd.ExecuteNonQuery();

				//delete contact links
				cmd.CommandText = "DELETE FROM crmProjectContacts WHERE ProjectID=" + projectId;
				cmd.ExecuteNonQuery();

				//delete tag links
				cmd.CommandText = "DELETE FROM crmProjectTags WHERE ProjectID=" + projectId;
				cmd.ExecuteNonQuery();

				//delete view history
				cmd.CommandText = "DELETE FROM crmProjectViewHistory WHERE ProjectID=" + projectId;
				cmd.ExecuteNonQuery();

				//delete subscribers
				cmd.CommandText = "DELETE FROM crmProjectSubscribers WHERE ProjectID=" + projectId;
				cmd.ExecuteNonQuery();

				//delete project
				cmd.CommandText = "DELETE FROM crmProjects WHERE ProjectID=" + projectId;
				cmd.ExecuteNonQuery();

				cmd.Connection.Close();
			}
		}

		/// <summary>
		/// Counts projects in one instance on the caller's command, using the open-if-closed
		/// pattern.
		/// </summary>
		public static int GetProjectsCount(int instanceId, SqlCommand cmd)
		{
			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();

			cmd.CommandText = "SELECT COUNT(ProjectID) FROM crmProjects WHERE InstanceID=@InstanceID";
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);
			// COUNT always yields one row, so the null check below only covers a scalar that is
			// not an int. In that case the method returns 0.
			var result = cmd.ExecuteScalar() as int?;

			cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();

			return result == null ? 0 : (int)result;
		}

		/// <summary>
		/// Sets or clears the project's assignee on a new command that it opens and closes itself.
		/// </summary>
		public static void AssignProjectToUser(int projectId, int? userId)
		{
			var cmd = DBUtils.GetNewCommandObject();

			cmd.Connection.Open();

			cmd.CommandText = "UPDATE crmProjects SET AssignedToUserID=@AssignedToUserID WHERE ProjectID=@ProjectID";
			cmd.Parameters.AddWithValue("@ProjectID", projectId);
			// A null userId writes DB NULL, so passing null removes the current assignment.
			cmd.Parameters.AddWithValue("@AssignedToUserID", userId.HasValue ? (object)userId : DBNull.Value);
			cmd.ExecuteNonQuery();

			cmd.Connection.Close();
		}

		public static int CreateProject(SqlCommand cmd, int instanceId, string name, decimal? projectValue, string valueCurrCode)
		{
			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);
			cmd.Parameters.AddWithValue("@Name", name);
			// A null value is stored as DB NULL, not as 0.
			cmd.Parameters.AddWithValue("@Value", projectValue.HasValue ? (object)projectValue.Value : DBNull.Value);
			cmd.Parameters.AddWithValue("@ValueCurrency", valueCurrCode);

			cmd.CommandText =
				@"INSERT INTO crmProjects ([InstanceID], [Name], Value, ValueCurrency)
					VALUES (@InstanceID, @Name, @Value, @ValueCurrency)
					SELECT @@IDENTITY";

			// @@IDENTITY comes back as a numeric value, not an int, so Convert.ToInt32 is used
			// rather than a cast.
			var projectId = Convert.ToInt32(cmd.ExecuteScalar());

			cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();

			// Runs after this method has closed any connection it opened. The comment is written
			// through Comments with the new ID, not through the caller's command.
			Comments.AddCommentToProject(projectId, null, null, 0, "project created", CommentType.System, false, null);

			return projectId;
		}

		/// <summary>
		/// Overwrites name, closed flag, value and currency together. A null projectValue clears
		/// the stored value, and a missing ProjectID updates no row.
		/// </summary>
		public static void UpdateProject(SqlCommand cmd, int projectId, string name, bool isClosed, decimal? projectValue, string valueCurrCode)
		{
			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@Name", name);
			cmd.Parameters.AddWithValue("@ProjectID", projectId);
			cmd.Parameters.AddWithValue("@IsClosed", isClosed);
			cmd.Parameters.AddWithValue("@Value", projectValue.HasValue ? (object)projectValue.Value : DBNull.Value);
			cmd.Parameters.AddWithValue("@ValueCurrency", valueCurrCode);

			cmd.CommandText =
				@"UPDATE crmProjects SET Name=@Name, IsClosed=@IsClosed, Value=@Value, ValueCurrency=@ValueCurrency WHERE ProjectID=@ProjectID";

			cmd.ExecuteNonQuery();
			cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();
		}

		/// <summary>
		/// Sets IsClosed to the given flag, so the same call reopens a project when close is false.
		/// </summary>
		public static void CloseProject(SqlCommand cmd, int projectId, bool close)
		{
			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@IsClosed", close);
			cmd.Parameters.AddWithValue("@ProjectID", projectId);

			cmd.CommandText = "UPDATE crmProjects SET IsClosed=@IsClosed WHERE ProjectID=@ProjectID";
			cmd.ExecuteNonQuery();
			cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();
		}

		/// <summary>
		/// Same lookup with no project excluded.
		/// </summary>
		public static int? GetProjectByName(SqlCommand cmd, string name, int instanceId)
		{
			return GetProjectByName(cmd, name, instanceId, null);
		}

		/// <summary>
		/// Returns the ID of a project in the instance whose Name equals the given name, or null
		/// when none matches. If several rows match, ExecuteScalar gives only the first one's ID.
		/// </summary>
		public static int? GetProjectByName(SqlCommand cmd, string name, int instanceId, int? excludeProjectId)
		{
			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();

			cmd.CommandText = "SELECT ProjectID FROM crmProjects WHERE Name=@Name AND InstanceID=@InstanceID";
			cmd.Parameters.AddWithValue("@Name", name);
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);

			// Adding the exclusion stops a project from matching itself. For example, saving
			// project 7 under its current name returns null instead of 7.
			if (excludeProjectId != null)
			{
				cmd.CommandText += " AND ProjectID<>@ExcudeProjectID";
				cmd.Parameters.AddWithValue("@ExcudeProjectID", excludeProjectId.Value);
			}

			var result = cmd.ExecuteScalar();

			cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();

			// A missing row makes ExecuteScalar return null, and "as int?" turns that into null.
			return result as int?;
		}

		/// <summary>
		/// Keeps a per-user list of viewed projects capped at five rows. A repeat view only
		/// refreshes the date. A new view may first evict the oldest entry.
		/// </summary>
		public static void UpdateViewHistory(SqlCommand cmd, int userId, int projectId)
		{
			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();
			//check if the project id is in the history and simply update the ViewDate

			cmd.CommandText = "select UserID from crmProjectViewHistory WHERE ProjectID=@ProjectID AND UserID=@UserID";
			cmd.Parameters.AddWithValue("@UserID", userId);
			cmd.Parameters.AddWithValue("@ProjectID", projectId);

			if (cmd.ExecuteScalar() != null)
			{
				//simply update
				cmd.CommandText = "UPDATE crmProjectViewHistory SET ViewDate=getdate() WHERE ProjectID=@ProjectID AND UserID=@UserID";
				cmd.ExecuteNonQuery();
			}
			else
			{
				//get the max of 5 limitation
				cmd.CommandText = "SELECT MIN(ViewDate), COUNT(ProjectID) FROM crmProjectViewHistory WHERE UserID=@UserID";
				var r = cmd.ExecuteReader();
				r.Read();
				var minViewDate = r[0];
				var count = Convert.ToInt32(r[1]);
				r.Close();
				// The eviction runs only at exactly five rows. For example, with five rows,
				// viewing a sixth project deletes the oldest and inserts the new one, leaving
				// five. Every row that shares the oldest date is deleted, which can leave fewer
				// than five.
				if (count == 5) //delete the 5th record                
				{
					cmd.CommandText = "DELETE FROM crmProjectViewHistory WHERE UserID=@UserID AND ViewDate=@ViewDate";
					// The earlier @UserID and @ProjectID parameters remain on the command, so the
					// DELETE and the INSERT both reuse them.
					cmd.Parameters.AddWithValue("@ViewDate", minViewDate);
					cmd.ExecuteNonQuery();
				}

				//add to history
				cmd.CommandText = "INSERT INTO crmProjectViewHistory (UserID, ProjectID) VALUES (@UserID, @ProjectID)";
				cmd.ExecuteNonQuery();

			}

			if (!alreadyOpened)
				cmd.Connection.Close();
		}

		/// <summary>
		/// Lists open or closed projects of an instance, sorted by name. Each row carries the
		/// latest comment, found through LatestCommentID, and the assignee's name. Both are LEFT
		/// JOINs, so projects with neither still appear.
		/// </summary>
		public static DataTable GetProjectsDetailed(int instanceId, bool closed, int? assignedToUserId = null, int? tagId = null)
		{
			using (var cmd = DBUtils.GetNewCommandObject())
			{
				var sql = @"SELECT crmProjects.ProjectID, crmProjects.Name,
				crmComments.CommentDate AS LatestNoteDate, crmComments.Body AS LatestNote,
				crmUsers.UserName AS AssigneeUsername, crmUsers.UserID ";

				var suffix = @" FROM crmProjects
				LEFT JOIN crmComments ON crmComments.CommentID=crmProjects.LatestCommentID
				LEFT JOIN crmUsers ON crmUsers.UserID=crmProjects.AssignedToUserID ";

				cmd.Parameters.Clear();
				cmd.CommandText = sql + suffix + " WHERE crmProjects.IsClosed=@IsClosed AND crmProjects.InstanceID=" + instanceId;

				// The tag and assignee filters are optional and combine with AND when both are
				// given.
				if (tagId != null)
				{
					cmd.CommandText += " AND crmProjects.ProjectID IN (SELECT ProjectID FROM crmProjectTags WHERE TagID=@TagID) ";
					cmd.Parameters.AddWithValue("@TagID", tagId);
				}

				if (assignedToUserId != null)
				{
					cmd.CommandText += " AND crmProjects.AssignedToUserID=@UserID";
					cmd.Parameters.AddWithValue("@UserID", assignedToUserId.Value);
				}

				//respect the settings: "Only subscribed users can view reminders"
				var settings = Settings.GetParticularInstanceSettingsObject(instanceId);
				// When the instance setting is on and the current user is not an admin, only
				// projects assigned to that user or subscribed by them remain.
				if (settings.ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
				{
					cmd.CommandText += " AND (crmProjects.AssignedToUserID=@CurrUserID OR crmProjects.ProjectID IN (SELECT ProjectID FROM crmProjectSubscribers WHERE UserID=@CurrUserID)) ";
					cmd.Parameters.AddWithValue("@CurrUserID", User.CurrentUserID);
				}

				cmd.CommandText += " ORDER BY crmProjects.Name";

				// Added after the text is built. Parameters bind by name, so the order they are
				// added in does not matter.
				cmd.Parameters.AddWithValue("@IsClosed", closed);
				cmd.Connection.Open();
				var reader = cmd.ExecuteReader();
				var dt = new DataTable();
				dt.Load(reader);
				reader.Close();
				cmd.Connection.Close();

				cmd.Parameters.Clear();
				return dt;
			}
		}

		/// <summary>
		/// Lists ID, name and value of an instance's projects on the caller's command. A companyId
		/// or contactId of 0 means no filter. When both are nonzero, a project must be linked to
		/// both.
		/// </summary>
		public static DataTable GetProjectsSimple(SqlCommand cmd, int instanceId, int companyId = 0, int contactId = 0)
		{
			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();
			cmd.CommandText =
			@"SELECT crmProjects.ProjectID, crmProjects.Name, ISNULL(crmProjects.Value, 0) as Value
				FROM crmProjects
				WHERE crmProjects.InstanceID=@InstanceID";

			if (companyId != 0)
			{
				cmd.CommandText += " AND ProjectID IN (SELECT ProjectID FROM crmProjectCompanies WHERE CompanyID=@CompanyID) ";
				cmd.Parameters.AddWithValue("@CompanyID", companyId);
			}
			if (contactId != 0)
			{
				cmd.CommandText += " AND ProjectID IN (SELECT ProjectID FROM crmProjectContacts WHERE ContactID=@ContactID) ";
				cmd.Parameters.AddWithValue("@ContactID", contactId);
			}

			cmd.CommandText += " ORDER BY crmProjects.Name";

			cmd.Parameters.AddWithValue("@InstanceID", instanceId);
			var reader = cmd.ExecuteReader();
			var dt = new DataTable();
			dt.Load(reader);
			reader.Close();
			cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();
			return dt;
		}

		/// <summary>
		/// The IF NOT EXISTS guard makes repeated calls leave a single link row for the pair.
		/// </summary>
		public static void AddCompanyToProject(int projectId, int companyId)
		{
			using (var conn = DBUtils.GetNewConnection())
			{
				conn.Open();

				conn.Execute(
				@"if not exists (SELECT ProjectID FROM crmProjectCompanies WHERE ProjectID=@ProjectID and CompanyID=@CompanyID)
					INSERT INTO crmProjectCompanies (ProjectID, CompanyID) VALUES (@ProjectID, @CompanyID)",
					new { ProjectID = projectId, CompanyID = companyId });
			}
		}

		/// <summary>
		/// Same guard as the company link: calling it twice still leaves one contact link row.
		/// </summary>
		public static void AddContactToProject(int projectId, int contactId)
		{
			using (var conn = DBUtils.GetNewConnection())
			{
				conn.Open();

				conn.Execute(
				@"if not exists (SELECT ProjectID FROM crmProjectContacts WHERE ProjectID=@ProjectID and ContactID=@ContactID)
					INSERT INTO crmProjectContacts (ProjectID, ContactID) VALUES (@ProjectID, @ContactID)",
					new { ProjectID = projectId, ContactID = contactId });
			}
		}

		/// <summary>
		/// Deletes one project-company link. If no such link exists, nothing changes.
		/// </summary>
		public static void RemoveCompanyFromProject(SqlCommand cmd, int projectId, int companyId)
		{
			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@ProjectID", projectId);
			cmd.Parameters.AddWithValue("@CompanyID", companyId);

			cmd.CommandText = "DELETE FROM crmProjectCompanies WHERE ProjectID = @ProjectID and CompanyID=@CompanyID";
			cmd.ExecuteNonQuery();

			cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();
		}

		/// <summary>
		/// Deletes one project-contact link. If no such link exists, nothing changes.
		/// </summary>
		public static void RemoveContactFromProject(SqlCommand cmd, int projectId, int contactId)
		{
			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@ProjectID", projectId);
			cmd.Parameters.AddWithValue("@ContactID", contactId);

			cmd.CommandText = "DELETE FROM crmProjectContacts WHERE ProjectID = @ProjectID and ContactID=@ContactID";
			cmd.ExecuteNonQuery();

			cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();
		}

		/// <summary>
		/// Returns the name and ID of each company linked to the project. The INNER JOIN drops any
		/// link whose company row is missing.
		/// </summary>
		public static DataTable GetCompaniesInProject(SqlCommand cmd, int projectId)
		{
			var ds = new DataTable();

			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();
			cmd.CommandText =
			@"SELECT crmCompanies.Name, crmCompanies.CompanyID
				FROM crmCompanies
				INNER JOIN crmProjectCompanies ON crmProjectCompanies.CompanyID=crmCompanies.CompanyID
				WHERE crmProjectCompanies.ProjectID=@ProjectID";
			cmd.Parameters.AddWithValue("@ProjectID", projectId);

			var reader = cmd.ExecuteReader();
			ds.Load(reader);
			reader.Close();

			cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();
			return ds;
		}

		/// <summary>
		/// Returns the first name, last name and ID of each contact linked to the project. The
		/// INNER JOIN drops any link whose contact row is missing.
		/// </summary>
		public static DataTable GetContactsInProject(SqlCommand cmd, int projectId)
		{
			var dt = new DataTable();

			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

			cmd.Parameters.Clear();
			cmd.CommandText =
			@"SELECT crmContacts.FirstName, crmContacts.LastName, crmContacts.ContactID
				FROM crmContacts
				INNER JOIN crmProjectContacts ON crmProjectContacts.ContactID=crmContacts.ContactID
				WHERE crmProjectContacts.ProjectID=@ProjectID";
			cmd.Parameters.AddWithValue("@ProjectID", projectId);

			var reader = cmd.ExecuteReader();
			dt.Load(reader);
			reader.Close();

			cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();
			return dt;
		}
	}
}

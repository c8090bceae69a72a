/*
 * Records notes against a contact, company or project in crmComments and sends them out by email.
 * The public AddCommentTo overloads all pass their arguments to AddComment. AddComment looks up
 * the target row's name, email and InstanceID, can mail a copy to the target, inserts the note,
 * points the target's LatestCommentID at it, stores attachments and then mails the subscribers of
 * the entities involved. GetComments reads notes back for display, joined with author, attachment,
 * contact, company and project data, and filtered by instance, entity, assignee and visibility
 * settings. UpdateComment and DeleteComment act on a single row by its ID.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using NorviNix;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net.Mail;

namespace ZendeBex.BusinessLayer
{
	/// <summary>
	/// Data holder for a single task comment, carrying the author's ID and name alongside the text
	/// and its timestamp.
	/// </summary>
	public class TaskComment
	{
		public int CommentID { get; set; }
		public int TaskID { get; set; }
		public int UserID { get; set; } //who commented
		public string Username { get; set; }
		public string Body { get; set; }
		public DateTime Date { get; set; }
	}

	/// <summary>
	/// Static methods only; each one opens its own SqlConnection, so no state is kept between
	/// calls.
	/// </summary>
	public class Comments
	{
		/// <summary>
		/// Adds a comment to a company
		/// </summary>
		/// <param name="companyId"></param>
		/// <param name="userId"></param>
		/// <param name="comment"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public static int AddCommentToCompany(int companyId, int userId, string comment, CommentType type, IEnumerable<FileAttachment> attachments = null)
		{
			// Company-only note: no project link, no copy to the company, and the date defaults to
			// the instance's current time.
			return AddComment(null, companyId, null, userId, comment, type, false, null, attachments);
		}

		public static int AddCommentToCompany(int companyId, int? projectId, int userId, string comment, CommentType type, bool sendCopyToCompany = false,
			DateTime? commentDate = null, IEnumerable<FileAttachment> attachments = null, string emailSubject = null)
		{
			return AddComment(null, companyId, projectId, userId, comment, type, sendCopyToCompany, commentDate, attachments, emailSubject);
		}

		/// <summary>
		/// Adds a comment to a contact. The sysntax is the same as for company
		public static int AddCommentToContact(int contactId, int userId, string comment, CommentType type, IEnumerable<FileAttachment> attachments = null)
		{
			return AddComment(contactId:contactId, companyId:null, projectId:null, userId:userId, comment:comment, type:type, sendCopyToCompanyOrContact:false, commentDate: null, attachments:attachments);
		}

		public static int AddCommentToContact(int contactId, int? projectId, int userId, string comment, CommentType type, bool sendCopyToContact = false,
			DateTime? commentDate = null, IEnumerable<FileAttachment> attachments = null, string emailSubject = null)
		{
			return AddComment(contactId, null, projectId, userId, comment, type, sendCopyToContact, commentDate, attachments, emailSubject);
		}

		/// <summary>
		/// Both companyId and contactId may be passed here, but AddComment throws if both are
		/// non-null, so at most one of them can be set.
		/// </summary>
		public static int AddCommentToProject(int projectId, int? companyId, int? contactId, int userId, string comment, CommentType type, bool sendCopyToContactCompany = false, IEnumerable<FileAttachment> attachments = null, string emailSubject = null)
		{
			return AddComment(contactId:contactId, companyId:companyId, projectId:projectId, userId:userId, comment:comment, type:type, sendCopyToCompanyOrContact:sendCopyToContactCompany, commentDate:null, attachments:attachments, emailSubject:emailSubject);
		}

		/// <summary>
		/// Adds a comment either to a company or a contact, depending on if arguments contain companyId or contactId
		/// </summary>
		/// <param name="contactId"></param>
		/// <param name="companyId"></param>
		/// <param name="userId"></param>
		/// <param name="comment"></param>
		/// <param name="type">Type of comment to add</param>
		/// <returns> ID of the new comment </returns>
		public static int AddComment(int? contactId, int? companyId, int? projectId, int userId, string comment, CommentType type, bool sendCopyToCompanyOrContact = false,
			DateTime? commentDate = null, IEnumerable<FileAttachment> attachments = null, string emailSubject = null)
		{
			// A note belongs to at most one of company or contact. A project may go with either,
			// and that also links the company or contact to the project further down.
			if (companyId != null && contactId != null) 
				throw new Exception("Cant add a comment to both company and contact, specify company OR contact");

			using (SqlConnection conn = new SqlConnection(DBUtils._connStr))
			{
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;

				//get the name and instanceid of the entity
				string entityLink;
				String name, email;

				// The lookup tries contact, then company, then project. So when a project comes
				// with a contact or company, the name, email and InstanceID are read from the
				// contact or company row.
				if (contactId != null)
				{
                    entityLink = "ContactView.aspx?ContactID=" + contactId; //relative link!
					cmd.CommandText = "SELECT InstanceID, FirstName + ' ' + LastName as Name, Email FROM crmContacts WHERE ContactID=@ContactID";
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@ContactID", contactId);
				}
				else if (companyId != null)
				{
					entityLink = "CompanyView.aspx?CompanyID=" + companyId; //relative link!
					cmd.CommandText = "SELECT InstanceID, Name, Email FROM crmCompanies WHERE CompanyID=@CompanyID";
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@CompanyID", companyId);
				}
				else if (projectId != null)
				{
					entityLink = "ProjectView.aspx?ProjectID=" + projectId; //relative link!
					// Projects have no email column, and the empty string here means the
					// copy-to-target branch never runs for project-only notes.
					cmd.CommandText = "SELECT InstanceID, Name, '' as Email FROM crmProjects WHERE ProjectID=@ProjectID";
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@ProjectID", projectId);
				}
				else
					return 0;

				// Reached only when one of the three IDs was set; with none, the method has
				// already returned 0 without touching the database.
				conn.Open();
				SqlDataReader reader = cmd.ExecuteReader();
				// An ID with no matching row returns 0 and saves nothing, not even the project
				// links or emails, so callers see 0 as nothing saved.
				if (!reader.Read())
				{
					reader.Close();
					conn.Close();
					return 0;
				}
			
				int instanceId = Convert.ToInt32(reader["InstanceID"]);
				name = reader["Name"].ToString();
				// A NULL Email converts to the empty string here, which the copy check below
				// treats the same as having no address.
				email = reader["Email"].ToString();
				reader.Close();

				// Looked up once and used as the sender display name for both the copy and the
				// subscriber notification.
				string currUserName = User.GetUserNameById(userId);

				// Runs before the insert, so the project link is already made even if a later step
				// throws.
				if (companyId != null && projectId != null)
				{
					Project.AddCompanyToProject((int)projectId, (int)companyId);
				}

				if (contactId != null && projectId != null)
				{
					Project.AddContactToProject((int)projectId, (int)contactId);
				}

				// Built once and handed to both outgoing emails. It stays null when no attachments
				// were passed. Entries without FileData are left out of the mail but are still
				// stored with the comment below.
				List<Attachment> mailAttachments = null;
				if (attachments != null)
				{
					mailAttachments = new List<Attachment>();
					foreach (FileAttachment fa in attachments)
					{
						if (fa.FileData != null)
							mailAttachments.Add(new Attachment(new MemoryStream(fa.FileData), fa.FileName));
					}
				}

				if (sendCopyToCompanyOrContact && (email != ""))
				{
					string sig = User.GetUserSignature(userId); 
					// The subject falls back to "Attn. " followed by the looked-up name of the
					// contact or company.
					if (String.IsNullOrWhiteSpace(emailSubject)) emailSubject = "Attn. " + name;
					if (!String.IsNullOrWhiteSpace(sig)) sig = "\n\n" + sig;
					// No instance ID is passed here, so SendMail resolves the current instance
					// rather than using the one read above.
					SendMail.Send(new string[] {email}, emailSubject, comment + sig, null, currUserName, 
						null, false, mailAttachments);
					// The marker is added after sending, so the recipient gets the bare text while
					// the stored note and the subscriber mail both carry it.
					comment = comment + "\n[i]a copy of this note has been sent to [b]" + name + "[/b][/i]";
				}

				//insert record
				cmd.CommandText = @"INSERT INTO crmComments (CompanyID, ContactID, ProjectID, UserID, Body, CommentType, CommentDate, InstanceID) VALUES (@CompanyID, @ContactID, @ProjectID, @UserID, @Body, @CommentType, @CommentDate, @InstanceID) SELECT @@IDENTITY";
				// The INSERT ends with SELECT @@IDENTITY, so ExecuteScalar below returns the new
				// CommentID. Clearing here drops the lookup parameter before the insert's own set
				// is added.
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("@ContactID", contactId == null ? DBNull.Value : (object)contactId.Value);
				cmd.Parameters.AddWithValue("@CompanyID", companyId == null ? DBNull.Value : (object)companyId.Value);
				cmd.Parameters.AddWithValue("@ProjectID", projectId == null ? DBNull.Value : (object)projectId.Value);
				cmd.Parameters.AddWithValue("@InstanceID", instanceId);
				// User ID 0 is stored as NULL, which is how the notes logged by SendMail's helpers
				// end up without an author.
				cmd.Parameters.AddWithValue("@UserID", userId == 0 ? DBNull.Value : (object)userId);
				cmd.Parameters.AddWithValue("@Body", comment);
				cmd.Parameters.AddWithValue("@CommentType", (int) type);
				// An explicit date is stored as given; otherwise the time comes from VariousUtils
				// for this comment's instance.
				cmd.Parameters.AddWithValue("@CommentDate", commentDate != null ? (DateTime)commentDate: VariousUtils.GetCurrTime(instanceId));

				int newId = Convert.ToInt32(cmd.ExecuteScalar());

				// @LatestCommentID is shared by all three updates, and each update adds its own
				// key to the same collection. With a contact and a project, for example, both the
				// contact and the project point at the new ID.
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("@LatestCommentID", newId);

				//if it's a contact - refresh "latest comment" value
				if (contactId != null)
				{
                    cmd.CommandText = "UPDATE crmContacts SET LatestCommentID=@LatestCommentID WHERE ContactID=@ContactID";
					cmd.Parameters.AddWithValue("@ContactID", (int)contactId);
					cmd.ExecuteNonQuery();
				}
				//if it's a company - refresh "latest comment" value
				if (companyId != null)
				{
					cmd.CommandText = "UPDATE crmCompanies SET LatestCommentID=@LatestCommentID WHERE CompanyID=@CompanyID";
					cmd.Parameters.AddWithValue("@CompanyID", (int)companyId);
					cmd.ExecuteNonQuery();
				}
				//if it's a project - refresh "latest comment" value
				if (projectId != null)
				{
					cmd.CommandText = "UPDATE crmProjects SET LatestCommentID=@LatestCommentID WHERE ProjectID=@ProjectID";
					cmd.Parameters.AddWithValue("@ProjectID", (int)projectId);
					cmd.ExecuteNonQuery();
				}

				//add attachments
				if (attachments != null)
				{
					// Every FileAttachment is stored here, including those whose null FileData
					// kept them out of the mail.
					foreach (FileAttachment fa in attachments)
					{
						Attachments.AddAttachmentToComment(newId, fa, instanceId);
					}
				}

				// Recipients are gathered while the connection is still open, because
				// GetSubscriberEmails runs on this same command.
				List<string> emailsToSendTo = new List<string>();

				//notify subscribers
				if (companyId != null)
					emailsToSendTo.AddRange(Subscribers.GetSubscriberEmails((int) companyId, EntityType.Company, cmd, userId));
				if (contactId != null)
					emailsToSendTo.AddRange(Subscribers.GetSubscriberEmails((int) contactId, EntityType.Contact, cmd, userId));
				if (projectId != null)
					emailsToSendTo.AddRange(Subscribers.GetSubscriberEmails((int) projectId, EntityType.Project, cmd, userId));

				conn.Close();

				// Without this, a user subscribed to both a contact and its project would get two
				// copies of the notification.
				emailsToSendTo = emailsToSendTo.Distinct().ToList(); //clean up from duplicates

				//send notifications
				entityLink = VariousUtils.GetApplicationURL(instanceId) + "/" + entityLink; //absolute link
				// The relative link is made absolute here: "ContactView.aspx?ContactID=42" becomes
				// the instance's application URL, a slash, then that path.
				string msgBody = $"'{name}' has been updated:\n{comment}\n\nTo view the updates please visit: {entityLink}";
				string subj = "CRM-update: " + name;

				// An empty recipient list makes SendMail return at once, so notes on entities
				// without subscribers send nothing here.
				SendMail.Send(emailsToSendTo.ToArray(), subj, msgBody, null, currUserName, 
					instanceId, false, mailAttachments);

				return newId;
			}
		}

		/// <summary>
		/// Edits comment body
		/// </summary>
		/// <param name="commentId">Comment to update</param>
		/// <param name="body">New body</param>
		public static void UpdateComment(int commentId, string body)
		{
			// Only Body changes; the comment's date, type, author and entity links keep their
			// stored values.
			SqlConnection conn = new SqlConnection(DBUtils._connStr);
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn; 
			conn.Open();

			cmd.CommandText = "UPDATE crmComments SET Body=@Body WHERE CommentID=@CommentID";
			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@Body", body);
			cmd.Parameters.AddWithValue("@CommentID", commentId);
			cmd.ExecuteNonQuery();
			cmd.Parameters.Clear();

			conn.Close();
		}

		/// <summary>
		/// Deletes a comment
		/// </summary>
		/// <param name="commentId">Comment to kill</param>
		public static void DeleteComment(int commentId)
		{
			SqlConnection conn = new SqlConnection(DBUtils._connStr);
            SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			conn.Open();

			cmd.CommandText = "DELETE FROM crmComments WHERE CommentID=@CommentID";
			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@CommentID", commentId);
			cmd.ExecuteNonQuery();

			cmd.Parameters.Clear();
			conn.Close();
		}

		/// <summary>
		/// Gets comments for a given entity of a given type
		/// </summary>
		/// <param name="entityId">Entity identifier. If NULL - return comments for all entities</param>
		/// <param name="entityType">Is this a company? Or a contact? Or both? Depends if entityId is null </param>
		/// <param name="numberOfCommentsToShow"> How many to get. All - idf 0 specified </param>
		/// <returns></returns>
		public static DataTable GetComments(int? entityId, EntityType entityType, int numberOfCommentsToShow, int? assignedToUserId, bool hideSystemComments = false)
		{
			SqlConnection conn = new SqlConnection(DBUtils._connStr);
            SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;

			// A positive count caps the rows, e.g. 20 gives "SELECT  TOP 20 ..."; zero or a
			// negative number returns everything. TOP counts joined rows, so a comment with two
			// attachments takes up two of them.
			string TOPstring = numberOfCommentsToShow > 0 ? " TOP " + numberOfCommentsToShow : "";

			// Results are always limited to the current instance, whatever entity is requested.
			int instanceId = Instance.CurrentInstanceID;

			conn.Open();
			// The company join matches either the comment's own company or the company of its
			// contact, so filtering by a company also returns notes left on that company's
			// contacts.
			cmd.CommandText = @"SELECT " + TOPstring + @" crmComments.CommentID, crmComments.CommentDate, crmComments.Body, crmUsers.UserName, crmFileAttachments.FileID, crmFileAttachments.FileName, crmFileAttachments.GoogleDriveUrl,
				crmCompanies.CompanyID, crmContacts.ContactID, crmContacts.FirstName, crmContacts.LastName, crmCompanies.Name as CompanyName, crmComments.CommentType,
				crmProjects.ProjectID, crmProjects.Name as ProjectName, crmComments.UserID
				FROM crmComments
				LEFT OUTER JOIN crmUsers ON crmComments.UserID = crmUsers.UserID
				LEFT OUTER JOIN crmFileAttachments ON crmFileAttachments.CommentID = crmComments.CommentID
				LEFT OUTER JOIN crmContacts ON crmContacts.ContactID = crmComments.ContactID
				LEFT OUTER JOIN crmCompanies ON crmCompanies.CompanyID = crmComments.CompanyID OR crmCompanies.CompanyID = crmContacts.CompanyID
				LEFT OUTER JOIN crmProjects ON crmProjects.ProjectID = crmComments.ProjectID
				WHERE (crmComments.InstanceID=@InstanceID) ";
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);

			// entityId is ignored unless entityType is Company, Contact or Project; any other type
			// leaves addWhere empty and applies no entity filter.
			string addWhere = "";
			//this happens only in Company/Contact views - add filters
			if (entityId != null)
			{
				//filter by theID
				if (entityType == EntityType.Company)
					addWhere = " AND crmCompanies.CompanyID={0} ";
				if (entityType == EntityType.Contact)
					addWhere = " AND crmComments.ContactID={0} ";
				if (entityType == EntityType.Project)
					addWhere = " AND crmComments.ProjectID={0} ";
			}

			// With entityId 12 and EntityType.Contact this gives " AND crmComments.ContactID=12 ";
			// an empty addWhere formats to an empty string.
			string entityFilter = String.Format(addWhere, entityId); //change entityid filter SQL depending on entire panel (selected company or contact)

			// Drops notes whose CommentType equals 5.
			if (hideSystemComments)
				entityFilter += " AND crmComments.CommentType<>5 ";

			if (assignedToUserId != null)
			{
				addWhere = " AND (crmContacts.AssignedToUserID={0} OR crmCompanies.AssignedToUserID={0} OR crmProjects.AssignedToUserID={0}) ";
				// All three placeholders read argument {0}, so the same user ID is matched against
				// the contact, company and project assignee.
				entityFilter += String.Format(addWhere, assignedToUserId.Value, assignedToUserId.Value, assignedToUserId.Value);
			}

			// For non-admins in instances with this setting, only rows whose joined company,
			// contact or project is assigned to them, or that they subscribe to, are returned.
			if (Settings.GetParticularInstanceSettingsObject(instanceId).ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
			{
				cmd.CommandText += @" AND (crmCompanies.AssignedToUserID=@CurrUserID OR crmCompanies.CompanyID IN (SELECT CompanyID FROM crmCompanySubscribers WHERE UserID=@CurrUserID)
							OR crmContacts.AssignedToUserID=@CurrUserID OR crmContacts.ContactID IN (SELECT ContactID FROM crmContactSubscribers WHERE UserID=@CurrUserID)
							OR crmProjects.AssignedToUserID=@CurrUserID OR crmProjects.ProjectID IN (SELECT ProjectID FROM crmProjectSubscribers WHERE UserID=@CurrUserID)
						) ";
				cmd.Parameters.AddWithValue("@CurrUserID", User.CurrentUserID);
			}

			// Every filter is joined with AND, so adding the entity filter after the visibility
			// clause does not change the result.
			cmd.CommandText += entityFilter;

			// Highest CommentID first, so TOP keeps the newest rows.
			cmd.CommandText += " ORDER BY crmComments.CommentID DESC";
			
			SqlDataReader reader = cmd.ExecuteReader();
			DataTable table = new DataTable();
			// The DataTable is filled before the reader and connection close, so callers get a
			// detached table.
			table.Load(reader);
			reader.Close();
			conn.Close();
			return table;
		}
	}
}

/*
 * Manages tags for contacts, companies and projects in SQL Server: crmTags holds tag names per
 * instance, and crmContactTags, crmCompanyTags and crmProjectTags link tags to entities. The
 * public Tag* methods replace an entity's tags from a comma-separated string. They do this on one
 * open connection: delete the existing links, resolve each name to an ID by lookup or insert, link
 * those IDs, then delete the instance's tags that nothing links to. GetAll*Tags return tags with
 * usage counts, which GetTagCloudHTML renders as HTML. The Get*TagsString and Get*TagsLinkString
 * methods read one entity's tags through a command supplied by the caller.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using NorviNix;
using System.Data.SqlClient;
using System.Net;
using System.Text;

namespace ZendeBex.BusinessLayer
{
	public class TagUtils
	{
		/// <summary>
		/// Returns the ID of a tag, creating it when the instance has no tag of that name. The name
		/// is trimmed and lowercased first, so " Sales " is stored and matched as "sales".
		/// Different casings of a name therefore share one row.
		/// </summary>
		static int AddOrGetTag(string tag, int instanceId, SqlCommand cmd)
		{
			tag = tag.Trim().ToLower();

			// GetTagID returns 0 when no row matches, so only a positive result counts as found.
			int result = GetTagID(tag, instanceId, cmd);
			if (result > 0)
				return result;

			cmd.Parameters.Clear();

			// The INSERT and the trailing SELECT run as one batch. ExecuteScalar yields the
			// identity value of the row just inserted.
			cmd.CommandText = "INSERT INTO crmTags (Name, InstanceID) VALUES (@Name, @InstanceID) SELECT @@IDENTITY";
			cmd.Parameters.AddWithValue("@Name", tag);
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);
			result = Convert.ToInt32(cmd.ExecuteScalar());

			// The command is shared with the caller's later steps, so its parameters are cleared
			// before it is handed back.
			cmd.Parameters.Clear();

			return result;
		}

		/// <summary>
		/// Applies the same trim-and-lowercase normalization as AddOrGetTag, so lookups and inserts
		/// agree on the stored form. ExecuteScalar returns null when no row matches, and that case
		/// maps to 0.
		/// </summary>
		public static int GetTagID(string tag, int instanceId, SqlCommand cmd)
		{
			cmd.Parameters.Clear();
			cmd.CommandText = "SELECT TagID FROM crmTags WHERE Name=@Name AND InstanceID=@InstanceID";
			cmd.Parameters.AddWithValue("@Name", tag.Trim().ToLower());
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);

			object result = cmd.ExecuteScalar();

			cmd.Parameters.Clear();

			if (result != null)
				return Convert.ToInt32(result);
			else
				return 0;
		}

		/// <summary>
		/// Tags individual contact
		/// </summary>
		public static void TagContact(string tags, int instanceId, int contactId)
		{
			// Runs the whole replace sequence on one connection. The two using blocks dispose both
			// the command and its connection even if a step throws. Unlinking comes first so the
			// new string fully replaces the old tags; an empty string leaves the contact untagged.
			// Pruning comes last so tags just dropped from this contact are removed if nothing
			// else uses them.
			using (SqlCommand cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{

				//open the connection, because several DB cals need one.
				cmd.Connection.Open();

				//remove all existing tags 
				UnTagContact(contactId, cmd);

				//retrieve list of tag id from tag string
				var tagIds = GetTagsFromTagString(tags, instanceId, cmd);

				//assign contact by tags
				foreach (int tagId in tagIds)
					TagContact(contactId, tagId, cmd);

				//delete unused tags
				DeleteUnusedTags(instanceId, cmd);

				// Closing here is redundant with disposal of the connection, but harmless.
				cmd.Connection.Close();
			}
		}

		/// <summary>
		/// Tags individual project
		/// </summary>
		public static void TagProject(string tags, int instanceId, int projectId)
		{
			// Same replace sequence as TagContact, applied to crmProjectTags.
			using (var cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{

				//open the connection, because several DB cals need one.
				cmd.Connection.Open();

				//remove all existing tags 
				UnTagProject(projectId, cmd);

				//retrieve list of tag id from tag string
				var tagIds = GetTagsFromTagString(tags, instanceId, cmd);

				//assign project by tags
				foreach (int tagId in tagIds)
					TagProject(projectId, tagId, cmd);

				//delete unused tags
				DeleteUnusedTags(instanceId, cmd);

				cmd.Connection.Close();
			}
		}

		/// <summary>
		/// returns list of Ids for tags in string
		/// </summary>
		private static List<int> GetTagsFromTagString(string tags, int instanceId, SqlCommand cmd)
		{
			// Splits only on commas and drops empty pieces. Given "red, ,Blue,red", the pieces are
			// "red", " ", "Blue" and "red".
			var tagsArr = tags.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
			var tagIds = new List<int>();
			if (tagsArr.Length > 0)
			{
				foreach (string tag in tagsArr)
				{
					// Whitespace-only pieces survive the split, so they are skipped here; in the
					// example the " " piece is dropped.
					if (String.IsNullOrWhiteSpace(tag))
						continue;
					//add tag or get existing tag IDs
					int tagId = TagUtils.AddOrGetTag(tag, instanceId, cmd);

					//store tag IDs in array
					tagIds.Add(tagId);
				}
			}
			// The list can hold the same ID more than once, as "red" does in the example. It is
			// empty when no usable names were given.
			return tagIds;
		}

		/// <summary>
		/// Tags individual company
		/// </summary>
		public static void TagCompany(string tags, int instanceId, int companyId)
		{
			// Same replace sequence as TagContact, applied to crmCompanyTags.
			using (var cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{

				cmd.Connection.Open();

				//remove all existing tags 
				UnTagCompany(companyId, cmd);

				//retrieve list of tag id from tag string
				var tagIds = GetTagsFromTagString(tags, instanceId, cmd);

				//assign company by tags
				foreach (int tagId in tagIds)
					TagCompany(companyId, tagId, cmd);

				//delete unused tags
				DeleteUnusedTags(instanceId, cmd);

				cmd.Connection.Close();
			}
		}

		#region Private Members

		/// <summary>
		/// Tags individual Contact
		/// </summary>
		static void TagContact(int contactId, int tagId, SqlCommand cmd)
		{
			// The "if not exists" guard makes linking idempotent. A repeated tag ID from the
			// parsed string therefore produces one link row, not two.
			cmd.Parameters.Clear();
			cmd.CommandText = "if not exists (SELECT TagID FROM crmContactTags WHERE TagID=@TagID and ContactID=@ContactID) INSERT INTO crmContactTags (TagID, ContactID) VALUES (@TagID, @ContactID)";
			cmd.Parameters.AddWithValue("@TagID", tagId);
			cmd.Parameters.AddWithValue("@ContactID", contactId);

			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// removes all tags from contact
		/// </summary>
		static void UnTagContact(int contactId, SqlCommand cmd)
		{
			// Removes every link row for the contact, whatever the tags' instance.
			cmd.Parameters.Clear();
			cmd.CommandText = "DELETE FROM crmContactTags WHERE ContactID=@ContactID";
			cmd.Parameters.AddWithValue("@ContactID", contactId);
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Tags individual Company
		/// </summary>
		static void TagCompany(int companyId, int tagId, SqlCommand cmd)
		{
			// Idempotent link insert for companies, guarded like the contact version.
			cmd.Parameters.Clear();
			cmd.CommandText = "if not exists (SELECT TagID FROM crmCompanyTags WHERE TagID=@TagID and CompanyID=@CompanyID) INSERT INTO crmCompanyTags (TagID, CompanyID) VALUES (@TagID, @CompanyID)";
			cmd.Parameters.AddWithValue("@TagID", tagId);
			cmd.Parameters.AddWithValue("@CompanyID", companyId);

			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// removes all tags from company
		/// </summary>
		static void UnTagCompany(int companyId, SqlCommand cmd)
		{
			// Removes every link row for the company.
			cmd.Parameters.Clear();
			cmd.CommandText = "DELETE FROM crmCompanyTags WHERE CompanyID=@CompanyID";
			cmd.Parameters.AddWithValue("@CompanyID", companyId);
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Tags individual Project
		/// </summary>
		static void TagProject(int projectId, int tagId, SqlCommand cmd)
		{
			// Idempotent link insert for projects, guarded like the contact version.
			cmd.Parameters.Clear();
			cmd.CommandText = "if not exists (SELECT TagID FROM crmProjectTags WHERE TagID=@TagID and ProjectID=@ProjectID) INSERT INTO crmProjectTags (TagID, ProjectID) VALUES (@TagID, @ProjectID)";
			cmd.Parameters.AddWithValue("@TagID", tagId);
			cmd.Parameters.AddWithValue("@ProjectID", projectId);

			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// removes all tags from project
		/// </summary>
		static void UnTagProject(int projectId, SqlCommand cmd)
		{
			// Removes every link row for the project.
			cmd.Parameters.Clear();
			cmd.CommandText = "DELETE FROM crmProjectTags WHERE ProjectID=@ProjectID";
			cmd.Parameters.AddWithValue("@ProjectID", projectId);
			cmd.ExecuteNonQuery();
		}


		/// <summary>
		/// Returns each instance tag linked to at least one company, with its link count. The inner
		/// join excludes tags that have no company links.
		/// </summary>
		public static Tag[] GetAllCompanyTags(int instanceId)
		{
			// Tag values are assigned field by field with no constructor call, so Tag is used here
			// as a value type collected in an untyped list.
			var tags = new ArrayList();

			using (SqlConnection conn = new SqlConnection(DBUtils._connStr))
			{
			using (SqlCommand cmd = new SqlCommand())
			{
				cmd.Connection = conn;
				cmd.CommandText = @"SELECT crmTags.TagID, crmTags.Name, COUNT(crmCompanyTags.CompanyID) as TagCount
						FROM crmTags
						INNER JOIN crmCompanyTags ON crmCompanyTags.TagID=crmTags.TagID
						WHERE crmTags.InstanceID=@InstanceID";

				//add subscribers list if neccessary
				if (Settings.GetParticularInstanceSettingsObject(instanceId).ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
                {
					// This extra condition must be appended before GROUP BY is added. It counts
					// only companies assigned to the current user, for non-admin users when the
					// instance setting asks for it.
					cmd.CommandText += " AND crmCompanyTags.CompanyID IN (SELECT CompanyID FROM crmCompanies WHERE AssignedToUserID=@AssignedToUserID) ";
					cmd.Parameters.AddWithValue("@AssignedToUserID", User.CurrentUserID);
                }


				// Groups the join rows per tag so that COUNT gives the number of linked companies.
				cmd.CommandText += " GROUP BY crmTags.TagID, crmTags.Name ";

				// Without this ORDER BY, SQL Server guarantees no order for the rows.
				if (Settings.ShowTagListAsMenu)
					cmd.CommandText += " ORDER BY crmTags.Name";

				// Adding the named parameter after the text is built is fine, because parameters
				// bind by name, not position.
				cmd.Parameters.AddWithValue("@InstanceID", instanceId);

				cmd.Connection.Open();

				SqlDataReader r = cmd.ExecuteReader();

				while (r.Read())
				{
					Tag machingTag;
					machingTag.Name = r["Name"].ToString();
					machingTag.Count = Convert.ToInt32(r["TagCount"]);
					machingTag.TagID = Convert.ToInt32(r["TagID"]);					
					tags.Add(machingTag);
						}				

				cmd.Connection.Close();
			}
			}

			// The typed overload of ToArray copies the list into a Tag[] so the cast succeeds.
			return (Tag[])tags.ToArray(typeof(Tag));
		}

		/// <summary>
		/// The extra join to crmContacts filters links by IsLead. Passing true counts only lead
		/// contacts, and false counts only non-leads.
		/// </summary>
		public static Tag[] GetAllContactTags(int instanceId, bool leads)
		{
			var tags = new ArrayList();

			using (SqlConnection conn = new SqlConnection(DBUtils._connStr))
			{
				using (SqlCommand cmd = new SqlCommand())
				{
					cmd.Connection = conn;
					cmd.CommandText = @"SELECT crmTags.TagID, crmTags.Name, COUNT(crmContactTags.ContactID) as TagCount
						FROM crmTags
						INNER JOIN crmContactTags ON crmContactTags.TagID=crmTags.TagID
						INNER JOIN crmContacts ON crmContacts.ContactID=crmContactTags.ContactID
						WHERE crmTags.InstanceID=@InstanceID AND crmContacts.IsLead=@IsLead";

					cmd.Parameters.AddWithValue("@IsLead", leads);

					//add subscribers list if neccessary
					if (Settings.GetParticularInstanceSettingsObject(instanceId).ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
                    {
						// Restricts the counts to contacts assigned to the current user, under the
						// same setting and admin check as the company query.
						cmd.CommandText += " AND crmContactTags.ContactID IN (SELECT ContactID FROM crmContacts WHERE AssignedToUserID=@AssignedToUserID) ";
						cmd.Parameters.AddWithValue("@AssignedToUserID", User.CurrentUserID);
                    }
							
					cmd.CommandText += " GROUP BY crmTags.TagID, crmTags.Name ";

					if (Settings.ShowTagListAsMenu)
						cmd.CommandText += " ORDER BY crmTags.Name";

					cmd.Parameters.AddWithValue("@InstanceID", instanceId);

					conn.Open();

					SqlDataReader r = cmd.ExecuteReader();

					while (r.Read())
					{
						Tag machingTag;
						machingTag.Name = r["Name"].ToString();
						machingTag.Count = Convert.ToInt32(r["TagCount"]);
						machingTag.TagID = Convert.ToInt32(r["TagID"]);
						tags.Add(machingTag);
					}				
				}

				conn.Close();
			}

			return (Tag[])tags.ToArray(typeof(Tag));
		}

		/// <summary>
		/// Project counterpart of GetAllCompanyTags, counting crmProjectTags links per tag.
		/// </summary>
		public static Tag[] GetAllProjectTags(int instanceId)
		{
			var tags = new ArrayList();
			using (SqlConnection conn = new SqlConnection(DBUtils._connStr))
			{
				using (SqlCommand cmd = new SqlCommand())
				{					
					cmd.Connection = conn;
					cmd.CommandText = @"SELECT crmTags.TagID, crmTags.Name, COUNT(crmProjectTags.ProjectID) as TagCount
						FROM crmTags
						INNER JOIN crmProjectTags ON crmProjectTags.TagID=crmTags.TagID
						WHERE crmTags.InstanceID=@InstanceID";

					//add subscribers list if neccessary
					if (Settings.GetParticularInstanceSettingsObject(instanceId).ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
                    {
						cmd.CommandText += " AND crmProjectTags.ProjectID IN (SELECT ProjectID FROM crmProjects WHERE AssignedToUserID=@AssignedToUserID) ";
						cmd.Parameters.AddWithValue("@AssignedToUserID", User.CurrentUserID);
                    }

					cmd.CommandText += " GROUP BY crmTags.TagID, crmTags.Name ";

					if (Settings.ShowTagListAsMenu)
						cmd.CommandText += " ORDER BY crmTags.Name";
					cmd.Parameters.AddWithValue("@InstanceID", instanceId);
					conn.Open();

					SqlDataReader r = cmd.ExecuteReader();

					while (r.Read())
					{
						Tag machingTag;
						machingTag.Name = r["Name"].ToString();
						machingTag.Count = Convert.ToInt32(r["TagCount"]);
						machingTag.TagID = Convert.ToInt32(r["TagID"]);
						tags.Add(machingTag);
					}				
				}
				conn.Close();
			}
			return (Tag[])tags.ToArray(typeof(Tag));
		}


		/// <summary>
		/// The format string receives {0} TagID, {1} HTML-encoded name, {2} a style attribute or
		/// empty, and {3} count. An empty array yields an empty string.
		/// </summary>
		public static string GetTagCloudHTML(Tag[] tags, string format)
		{
			string tagCloudHTML = "";

			//tags have number of usages
			//number of usages defines the size of the tag	

			//max font size
			int maxFontSize = 30;

			//min font size
			int minFontSize = 10;

			int maxUsage = 0;
			int minUsage = 0;

			//skip if no tags exist
			if (tags.Any())
			{
				//what is max usage
				maxUsage = tags.Max(x => x.Count);

				//what is min usage
				minUsage = tags.Min(x => x.Count);
			}
			//calulate difference in usage between max and min
			int usageDiff = maxUsage - minUsage == 0 ? 1 : maxUsage - minUsage;

			//iterate through tags and set font size
			foreach (Tag machingTag in tags)
			{
				// In menu mode each tag gets its own line with no size styling, and the computed
				// sizes are not used.
				if (Settings.ShowTagListAsMenu)
				{
					//build the tag add it to the string
					tagCloudHTML += String.Format(format, machingTag.TagID, WebUtility.HtmlEncode(machingTag.Name), "", machingTag.Count) + "<br/>";
				}
				else
				{
					//calculate font size 
					int fontSize = minFontSize + ((machingTag.Count - minUsage) * (maxFontSize - minFontSize) / usageDiff);

					//build the tag add it to the string
					tagCloudHTML += String.Format(format, machingTag.TagID, WebUtility.HtmlEncode(machingTag.Name), "style='font-size:" + fontSize + "px'", machingTag.Count);
				}
			}
			return tagCloudHTML;
		}


		/// <summary>
		/// Builds links to Companies.aspx filtered by TagID, separated by ", ". Names are
		/// HTML-encoded; IDs are numeric. Without an ORDER BY, the tag order is whatever the
		/// database returns.
		/// </summary>
		public static string GetCompanyTagsLinkString(int companyId, SqlCommand cmd)
		{
			cmd.Parameters.Clear();

			cmd.CommandText = @"SELECT crmTags.Name, crmTags.TagID FROM crmTags
				INNER JOIN crmCompanyTags ON crmCompanyTags.TagID=crmTags.TagID
				WHERE crmCompanyTags.CompanyID=@CompanyID";

			cmd.Parameters.AddWithValue("@CompanyID", companyId);

			// The method opens and later closes the connection only if the caller passed it in
			// closed; a connection the caller opened stays open.
			bool connectionWasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;

			if (!connectionWasOpen)
				cmd.Connection.Open();

			SqlDataReader r = cmd.ExecuteReader();

			StringBuilder builder = new StringBuilder();

			string delim = "";
			while (r.Read())
			{
				builder.Append(delim);
				builder.Append("<a href=\"Companies.aspx?TagID=");
				builder.Append(r["TagID"]);
				builder.Append("\">");
				builder.Append(WebUtility.HtmlEncode(r["Name"].ToString()));
				builder.Append("</a>");
				delim = ", ";
			}
			// The reader must be closed before the command or connection can run anything else.
			r.Close();

			// Clears the parameters so the caller can reuse the command.
			cmd.Parameters.Clear();

			if (!connectionWasOpen)
				cmd.Connection.Close();

			return builder.ToString();
		}

		/// <summary>
		/// Joins plain tag names with ", " and applies no HTML encoding. That makes it suitable for
		/// text, not markup.
		/// </summary>
		public static string GetCompanyTagsString(int companyId, SqlCommand cmd)
		{
			cmd.Parameters.Clear();

			cmd.CommandText = @"SELECT crmTags.Name FROM crmTags
				INNER JOIN crmCompanyTags ON crmCompanyTags.TagID=crmTags.TagID
				WHERE crmCompanyTags.CompanyID=@CompanyID";

			cmd.Parameters.AddWithValue("@CompanyID", companyId);

			bool connectionWasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;

			if (!connectionWasOpen)
				cmd.Connection.Open();

			SqlDataReader r = cmd.ExecuteReader();

			StringBuilder builder = new StringBuilder();

			string delim = "";
			while (r.Read())
			{
				builder.Append(delim);
				// The value is appended as read, without encoding.
				builder.Append(r["Name"]);
				delim = ", ";
			}
			r.Close();

			cmd.Parameters.Clear();

			if (!connectionWasOpen)
				cmd.Connection.Close();

			return builder.ToString();
		}

		/// <summary>
		/// Contact counterpart of GetCompanyTagsLinkString, linking to Contacts.aspx.
		/// </summary>
		public static string GetContactTagsLinkString(int contactId, SqlCommand cmd)
		{
			cmd.Parameters.Clear();

			cmd.CommandText = @"SELECT crmTags.Name, crmTags.TagID FROM crmTags
				INNER JOIN crmContactTags ON crmContactTags.TagID=crmTags.TagID
				WHERE crmContactTags.ContactID=@ContactID";

			cmd.Parameters.AddWithValue("@ContactID", contactId);

			bool connectionWasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;

			if (!connectionWasOpen)
				cmd.Connection.Open();

			SqlDataReader r = cmd.ExecuteReader();

			StringBuilder builder = new StringBuilder();

			string delim = "";
			while (r.Read())
			{
				builder.Append(delim);
				builder.Append("<a href=\"Contacts.aspx?TagID=");
				builder.Append(r["TagID"]);
				builder.Append("\">");
				builder.Append(WebUtility.HtmlEncode(r["Name"].ToString()));
				builder.Append("</a>");
				delim = ", ";
			}
			r.Close();

			cmd.Parameters.Clear();

			if (!connectionWasOpen)
				cmd.Connection.Close();

			return builder.ToString();
		}

		/// <summary>
		/// Joins names with a bare comma, unlike the company version. That is the same form
		/// TagContact splits, so "red,blue" can be passed straight back.
		/// </summary>
		public static string GetContactTagsString(int contactId, SqlCommand cmd)
		{
			cmd.Parameters.Clear();

			cmd.CommandText = @"SELECT crmTags.Name FROM crmTags
				INNER JOIN crmContactTags ON crmContactTags.TagID=crmTags.TagID
				WHERE crmContactTags.ContactID=@ContactID";

			cmd.Parameters.AddWithValue("@ContactID", contactId);

			bool connectionWasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;

			if (!connectionWasOpen)
				cmd.Connection.Open();

			SqlDataReader r = cmd.ExecuteReader();

			StringBuilder builder = new StringBuilder();

			string delim = "";
			while (r.Read())
			{
				builder.Append(delim);
				builder.Append(r["Name"]);
				// No space follows the comma; the Tag* methods trim each piece anyway.
				delim = ",";
			}
			r.Close();

			cmd.Parameters.Clear();

			if (!connectionWasOpen)
				cmd.Connection.Close();

			return builder.ToString();
		}


		/// <summary>
		/// Once tags are assigned and unassigned, some are no longer used by any project, contact or company, remove these tags from instance
		/// </summary>
		static void DeleteUnusedTags(int instanceId, SqlCommand cmd)
		{
			// Deletes the instance's tags that have no link in any of the three link tables. The
			// Tag* methods call it after relinking so orphaned names disappear. It checks all
			// three tables, so a tag still used by another entity type survives.
			cmd.CommandText = @"DELETE FROM crmTags
						WHERE TagID NOT IN (SELECT TagID FROM crmProjectTags)
						AND TagID NOT IN (SELECT TagID FROM crmContactTags)
						AND TagID NOT IN (SELECT TagID FROM crmCompanyTags)
						AND crmTags.InstanceID=@InstanceID";
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);
			cmd.ExecuteNonQuery();
		}



		
		/// <summary>
		/// Project counterpart of GetCompanyTagsLinkString, linking to Projects.aspx.
		/// </summary>
		public static string GetProjectTagsLinkString(int projectId, SqlCommand cmd)
		{
			cmd.Parameters.Clear();

			cmd.CommandText = @"SELECT crmTags.Name, crmTags.TagID FROM crmTags
				INNER JOIN crmProjectTags ON crmProjectTags.TagID=crmTags.TagID
				WHERE crmProjectTags.ProjectID=@ProjectID";

			cmd.Parameters.AddWithValue("@ProjectID", projectId);

			bool connectionWasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;

			if (!connectionWasOpen)
				cmd.Connection.Open();

			SqlDataReader r = cmd.ExecuteReader();

			StringBuilder builder = new StringBuilder();

			string delim = "";
			while (r.Read())
			{
				builder.Append(delim);
				builder.Append("<a href=\"Projects.aspx?TagID=");
				builder.Append(r["TagID"]);
				builder.Append("\">");
				builder.Append(WebUtility.HtmlEncode(r["Name"].ToString()));
				builder.Append("</a>");
				delim = ", ";
			}
			r.Close();

			cmd.Parameters.Clear();

			if (!connectionWasOpen)
				cmd.Connection.Close();

			return builder.ToString();
		}
		#endregion Private Members
	}
}

/*
 * Reads and writes company records in crmCompanies and related tables using ADO.NET commands and
 * Dapper queries. Methods that take a caller's SqlCommand open its connection only when it was
 * closed and close it again only in that case, so the caller's connection state is left as it was.
 * Most of them also clear the command's parameters before and after use, so the same command can
 * be passed from one call to the next. The other methods create their own command or connection.
 * Whether a company has a custom image is cached in HttpRuntime.Cache, and the image setters and
 * deleter evict that entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using NorviNix;
using Dapper;

namespace ZendeBex.BusinessLayer
{
	/// <summary>
	/// Value type whose static members do the work; the two fields only carry a company's name and
	/// id.
	/// </summary>
	public struct Company
	{
		public string Name;
		public int CompanyID;

		/// <summary>
		/// Returns null when no row matches; if several rows share the id, only the first one read
		/// is returned.
		/// </summary>
		public static string GetCompanyEmail(int companyId)
		{
			using (SqlConnection connection = DBUtils.GetNewOpenConnection())
				return connection.Query<string>("SELECT Email FROM crmCompanies WHERE CompanyID=@CompanyID", new { CompanyID = companyId }).FirstOrDefault();
		}

		public static string GetCompanyName(int companyId)
		{
			using (SqlConnection connection = DBUtils.GetNewOpenConnection())
				return connection.Query<string>("SELECT Name FROM crmCompanies WHERE CompanyID=@CompanyID", new { CompanyID = companyId }).FirstOrDefault();
		}

		/// <summary>
		/// Counts only companies with the given InstanceID and returns 0 when the scalar is null or
		/// not an int.
		/// </summary>
		public static int GetCompaniesCount(int instanceId, SqlCommand cmd)
		{
			// Remembers the incoming state so that only a connection opened here is closed here.
			bool isOpen = cmd.Connection.State == ConnectionState.Open;
			if (!isOpen) cmd.Connection.Open();

			cmd.Parameters.Clear();

			cmd.CommandText = "SELECT COUNT(CompanyID) FROM crmCompanies WHERE InstanceID=@InstanceID";
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);

			int? count = cmd.ExecuteScalar() as int?;
			cmd.Parameters.Clear();

			if (!isOpen)
				cmd.Connection.Close();

			return count ?? 0;

		}

		/// <summary>
		/// Returns the CompanyID for an email, or 0 when nothing matches. With an instance, the
		/// first row read wins. Without one, the match must be unique.
		/// </summary>
		public static int GetCompanyIdByEmail(string email, Nullable<int> instanceId)
		{
			object result = null;

			using (SqlCommand cmd = DBUtils.GetNewCommandObject(null))
			{
				// ExecuteScalar returns only the first row's CompanyID, so duplicate emails within
				// an instance still yield an id.
				if (instanceId.HasValue)
				{
					cmd.CommandText = "SELECT CompanyID FROM crmCompanies WHERE Email=@Email and InstanceID=@InstanceID";
					cmd.Parameters.AddWithValue("@Email", email);
					cmd.Parameters.AddWithValue("@InstanceID", instanceId);

					cmd.Connection.Open();
					result = cmd.ExecuteScalar();
					cmd.Connection.Close();
				}
				else
				{
					cmd.CommandText = "SELECT CompanyID FROM crmCompanies WHERE Email=@Email";
					cmd.Parameters.AddWithValue("@Email", email);
					cmd.Connection.Open();

					// Every row is read so duplicates can be counted; the last id read is kept.
					SqlDataReader rdr = cmd.ExecuteReader();
					int count = 0;
					while (rdr.Read())
					{
						count++;
						result = rdr["CompanyID"];
					}

					// An email shared by companies in different instances is ambiguous, so two or
					// more matches give 0 instead of an arbitrary id.
					if (count > 1) result = null;

					cmd.Connection.Close();
				}

			}

			if (result != null)
				return Convert.ToInt32(result); else
				return 0;

		}

		/// <summary>
		/// Sets or clears a company's assignee; a null userId is written as DBNull, leaving the
		/// company unassigned.
		/// </summary>
		public static void AssignCompanyToUser(int companyId, Nullable<int> userId)
		{
			using (SqlCommand cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{
				cmd.Connection.Open();

				cmd.CommandText = "UPDATE crmCompanies SET AssignedToUserID=@AssignedToUserID WHERE CompanyID=@CompanyID";
				cmd.Parameters.AddWithValue("@CompanyID", companyId);
				cmd.Parameters.AddWithValue("@AssignedToUserID", userId.HasValue ? userId.Value : (object)DBNull.Value);

				cmd.ExecuteNonQuery();
				cmd.Connection.Close();
			}
		}

		/// <summary>
		/// Builds and runs one SELECT over companies with their latest comment, assignee and any
		/// requested custom fields, then loads every row into a DataTable. customFieldNames
		/// receives the raw names of the added custom columns in the order they were joined.
		/// </summary>
		public static DataTable GetCompanies(int instanceId, out List<string> customFieldNames, string strTagId = null, string strUserId = null, string sortColumnName = null, List<int> customFieldsToShow = null)
		{

			using (SqlCommand cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{

				// The column list and the FROM/JOIN part are built separately, so each custom
				// field can add a column to one and a join to the other.
				string commandTextTop =
					@"SELECT crmCompanies.*, crmCompanies.Address1 + ' ' + crmCompanies.Address2 as Address,
					crmComments.CommentDate AS LatestNoteDate, crmComments.Body AS LatestNote,
					crmUsers.UserName AS AssigneeUsername, crmUsers.UserID ";


				string commandTextBottom = @" FROM crmCompanies
					LEFT JOIN crmComments ON crmComments.CommentID=crmCompanies.LatestCommentID
					LEFT JOIN crmUsers ON crmUsers.UserID=crmCompanies.AssignedToUserID ";


				customFieldNames = new List<string>();
				if (customFieldsToShow != null)
				{
					DataTable dt = CustomFields.GetFieldsForCompaniesOrContacts(Instance.CurrentInstanceID, true, false, false);
					foreach (DataRow row in dt.Rows)
					{

						// The field id goes straight into the table aliases. For example, field 7
						// joins crmCustomFieldCompanyValues_7 and selects from that alias.
						string fldId = row["FieldID"].ToString().Trim();
						if (customFieldsToShow.Contains(int.Parse(fldId)))
						{
							string fldName = row["FieldName"].ToString();
							// Single quotes are doubled because the name becomes a quoted column
							// alias. For example, Owner's becomes 'Owner''s'.
							string fldTitle = fldName.Replace("'", "''").Trim();

							commandTextBottom +=
						" LEFT JOIN crmCustomFieldCompanyValues crmCustomFieldCompanyValues_" + fldId + " ON crmCustomFieldCompanyValues_" + fldId + ".CompanyID = crmCompanies.CompanyID AND crmCustomFieldCompanyValues_" + fldId + ".FieldID=" + fldId + " ";

							// For selection combos the stored Value is an option id, so the
							// options table is joined on it cast to int and the option's text is
							// returned instead.
							if (Convert.ToInt32(row["Type"]) == (int)CustomFieldType.SelectionCombo)
							{
								commandTextBottom +=
								" LEFT JOIN crmCustomFieldOptions crmCustomFieldOptions_" + fldId + " ON crmCustomFieldOptions_" + fldId + ".FieldID=" + fldId + " " +
								" AND crmCustomFieldOptions_" + fldId + ".OptionID=cast(crmCustomFieldCompanyValues_" + fldId + ".Value as int) ";

								commandTextTop +=
									" , crmCustomFieldOptions_" + fldId + ".OptionValue AS '" + fldTitle + "' ";
							}
							else
							{
								commandTextTop +=
									", crmCustomFieldCompanyValues_" + fldId + ".Value AS '" + fldTitle + "' ";
							}

							customFieldNames.Add(fldName);
						}
					}
				}

				cmd.Parameters.Clear();
				// Parameters are cleared before the optional filters below add their own.
				cmd.CommandText = commandTextTop + commandTextBottom + " WHERE crmCompanies.InstanceID=" + Instance.CurrentInstanceID;


				if (!string.IsNullOrEmpty(strTagId))
				{
					// Convert.ToInt32 throws on non-numeric text, so a bad tag or user id fails
					// before the query runs.
					int tagId = Convert.ToInt32(strTagId);
					cmd.CommandText += " AND crmCompanies.CompanyID IN (SELECT CompanyID FROM crmCompanyTags WHERE TagID=@TagID)";
					cmd.Parameters.AddWithValue("@TagID", tagId);
				}

				if (!string.IsNullOrEmpty(strUserId))
				{
					int userId = Convert.ToInt32(strUserId);
					cmd.CommandText += " AND crmCompanies.AssignedToUserID=@UserID";
					cmd.Parameters.AddWithValue("@UserID", userId);
				}

				// When the instance setting limits visibility and the current user is not an
				// admin, only companies assigned to or subscribed by that user are returned.
				if ((Settings.GetParticularInstanceSettingsObject(instanceId)).ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
				{
					cmd.CommandText += " AND (crmCompanies.AssignedToUserID=@CurrUserID OR crmCompanies.CompanyID IN (SELECT CompanyID FROM crmCompanySubscribers WHERE UserID=@CurrUserID)) ";
					cmd.Parameters.AddWithValue("@CurrUserID", User.CurrentUserID);
				}

				// The sort defaults to Name. A leading minus means descending, so -City gives
				// ORDER BY [City] DESC.
				if (sortColumnName == null) sortColumnName = "Name";
				bool desc = sortColumnName.StartsWith("-");
				if (desc) { sortColumnName = sortColumnName.Substring(1); }

				// Closing brackets are doubled so the column name stays inside one bracketed
				// identifier.
				cmd.CommandText += " ORDER BY [" + sortColumnName.Replace("]", "]]") + "]";
				if (desc)
					cmd.CommandText += " DESC";

				DataTable table = new DataTable();
				cmd.Connection.Open();

				SqlDataReader dr = cmd.ExecuteReader();

				table.Load(dr);
				dr.Close();

				cmd.Connection.Close();
				return table;
			}
		}

		/// <summary>
		/// Removes a company in one SQL batch. Contacts are detached by setting CompanyID to NULL
		/// rather than deleted. Task comments go before their tasks because their subquery reads
		/// crmTasks, and the company row is deleted last, after the rows that refer to it.
		/// </summary>
		public static void DeleteCompany(int companyId)
		{
			using (SqlCommand cmd = DBUtils.GetNewCommandObject(null))
			{

				cmd.Connection.Open();
				cmd.CommandText = "UPDATE crmContacts SET CompanyID=NULL WHERE CompanyID=@CompanyID" +
					" DELETE FROM crmComments WHERE CompanyID=@CompanyID" +
					" DELETE FROM crmCompanyTags WHERE CompanyID=@CompanyID" +
					" DELETE FROM crmTaskComments WHERE TaskID IN (SELECT TaskID FROM crmTasks WHERE CompanyID=@CompanyID)" +
					" DELETE FROM crmTasks WHERE CompanyID=@CompanyID" +
					" DELETE FROM crmCompanyImages WHERE CompanyID=@CompanyID" +
					" DELETE FROM crmProjectCompanies WHERE CompanyID=@CompanyID" +
					" DELETE FROM crmCompanyViewHistory WHERE CompanyID=@CompanyID" +
					" DELETE FROM crmCompanySubscribers WHERE CompanyID=@CompanyID" +
					" DELETE FROM crmCustomFieldCompanyValues WHERE CompanyID=@CompanyID" +
					" DELETE FROM crmCompanies WHERE CompanyID=@CompanyID";

				cmd.Parameters.AddWithValue("@CompanyID", companyId);

				cmd.ExecuteNonQuery();
				cmd.Connection.Close();
			}
		}

		/// <summary>
		/// Returns the avatar handler URL when a custom image row exists, otherwise the default
		/// company image. The existence check is cached for 15 minutes under CompanyCustomAvatar
		/// plus the id, for example CompanyCustomAvatar42, so repeated calls skip the query until
		/// the entry expires or an image setter or deleter removes it.
		/// </summary>
		public static string GetCompanyImagePath(int companyId, SqlCommand cmd)
		{
			const string cacheApp = "CompanyCustomAvatar";
			string itemCache = cacheApp + companyId;

			bool val;
			object cached = System.Web.HttpRuntime.Cache[itemCache];
			if (cached != null)
			{
				val = (bool)cached;
			}
			else
			{
				bool connIsOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
				if (!connIsOpen)
				{
					cmd.Connection.Open();
				}

				cmd.CommandText = "SELECT CompanyID FROM crmCompanyImages WHERE CompanyID=" + companyId;
				object id = cmd.ExecuteScalar();

				if (!connIsOpen)
				{
					cmd.Connection.Close();
				}

				val = (id != null);
				HttpRuntime.Cache.Add(itemCache, val, null, DateTime.Now.AddMinutes(15), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
			}

			if (val)
			{
				return "AvatarImage.ashx?CompanyID=" + companyId;
			}

			return "images/company.gif";
		}

		/// <summary>
		/// A null upload does nothing. An upload with a blank file name is treated as removing the
		/// image.
		/// </summary>
		public static void SetCompanyImage(int companyId, System.Web.HttpPostedFile postedFile)
		{

			if (postedFile != null)
			{
				if (postedFile.FileName.Trim() == "")
				{
					DeleteCompanyImage(companyId);
					return;
				}

				// Keeps only the text after the last backslash, so C:\pics\logo.png becomes
				// logo.png. With no backslash, LastIndexOf gives -1 and the whole name is kept.
				string fileName = postedFile.FileName.Substring(postedFile.FileName.LastIndexOf("\\") + 1);

				int fileLength = postedFile.ContentLength;
				byte[] fileData = new byte[fileLength];
				postedFile.InputStream.Read(fileData, 0, fileLength);

				SetCompanyImage(companyId, fileName, fileData);
			}
		}

		/// <summary>
		/// Also evicts the cached existence flag so the next path lookup queries again.
		/// </summary>
		public static void DeleteCompanyImage(int companyId)
		{
			using (SqlCommand cmd = DBUtils.GetNewCommandObject(null))
			{

				cmd.Connection.Open();
				cmd.CommandText = "DELETE FROM crmCompanyImages WHERE CompanyID=" + companyId;
				cmd.ExecuteNonQuery();
				cmd.Connection.Close();

				System.Web.HttpRuntime.Cache.Remove("companyImage" + companyId);
				System.Web.HttpRuntime.Cache.Remove("CompanyCustomAvatar" + companyId);
			}
		}

		/// <summary>
		/// Replaces a company's image. Data over 25000 bytes throws before any database work, and a
		/// null or blank file name writes nothing.
		/// </summary>
		public static void SetCompanyImage(int companyId, string fileName, byte[] fileData)
		{
			if (fileData.Length > 25000)
				throw new ArgumentException("the image size should be 25kb max");

			if (fileName != null && fileName.Trim() != "")
			{

				using (SqlCommand cmd = DBUtils.GetNewCommandObject(null))
				{

					cmd.Connection.Open();

					// Deleting before inserting keeps at most one image row per company from this
					// method.
					cmd.CommandText = "DELETE FROM crmCompanyImages WHERE CompanyID=" + companyId;
					cmd.ExecuteNonQuery();

					cmd.CommandText =
						"INSERT INTO crmCompanyImages (CompanyID, ImageFileName, ImageFileData) VALUES (@CompanyID, @ImageFileName, @ImageFileData)";
					cmd.Parameters.AddWithValue("@CompanyID", companyId);
					cmd.Parameters.AddWithValue("@ImageFileName", fileName);
					cmd.Parameters.AddWithValue("@ImageFileData", fileData);
					cmd.ExecuteNonQuery();

					cmd.Connection.Close();

					HttpRuntime.Cache.Remove("companyImage" + companyId);
					HttpRuntime.Cache.Remove("CompanyCustomAvatar" + companyId);
				}
			}
			System.Web.HttpRuntime.Cache.Remove("companyImage" + companyId);
		}

		/// <summary>
		/// Inserts a company and returns its new id. It throws CompanyNameAlreadyTakenException
		/// when the name is already used in the instance, and it returns 0 once the row count
		/// reaches five.
		/// </summary>
		public static int CreateCompany(SqlCommand cmd, int instanceId, string name, string email, string website, string phone, string mobilePhone, string address1, string address2, string city, string stateRegion, string country, string postalCode, string comments, string fax)
		{
			// GetCompanyByName restores the connection state and clears parameters itself, so the
			// command is ready for the steps below.
			if (GetCompanyByName(cmd, name, instanceId).HasValue)
				throw new CompanyNameAlreadyTakenException("Company name already taken");

			bool connIsOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
			if (!connIsOpen) cmd.Connection.Open();

			cmd.CommandText = "SELECT COUNT(CompanyID) FROM crmCompanies";

			int companiesCount = 0;

			// A failed count is swallowed and leaves companiesCount at 0, so creation goes ahead.
			try
			{
				companiesCount = Convert.ToInt32(cmd.ExecuteScalar());
			}
			catch { }


			// This COUNT has no InstanceID filter, so every row in crmCompanies counts toward the
			// limit of five.
			if (companiesCount >= 5)
			{
				if (!connIsOpen)
					cmd.Connection.Close();

				// Outside a web request there is no context, and the method simply returns 0.
				if (HttpContext.Current != null)
				{
					HttpContext.Current.Response.Write("Only 5 companies allowed in the trial version.");
					HttpContext.Current.Response.End();
				}

				return 0;
			}

			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);
			cmd.Parameters.AddWithValue("@Name", name);
			cmd.Parameters.AddWithValue("@Website", StringUtils.NormalizeHttpAddress(website));
			cmd.Parameters.AddWithValue("@Email", email);
			cmd.Parameters.AddWithValue("@Phone", phone);
			cmd.Parameters.AddWithValue("@MobilePhone", mobilePhone);
			cmd.Parameters.AddWithValue("@Address1", address1);
			cmd.Parameters.AddWithValue("@Address2", address2);
			cmd.Parameters.AddWithValue("@City", city);
			cmd.Parameters.AddWithValue("@StateRegion", stateRegion);
			cmd.Parameters.AddWithValue("@Country", country);
			cmd.Parameters.AddWithValue("@PostalCode", postalCode);
			cmd.Parameters.AddWithValue("@Comments", comments);
			cmd.Parameters.AddWithValue("@Fax", fax);

			// The INSERT and SELECT @@IDENTITY run in one batch, so the scalar read is the
			// identity generated by this insert.
			cmd.CommandText =
				"INSERT INTO crmCompanies ([InstanceID], [Name], Website, Email, Phone, MobilePhone, Address1, Address2, City, StateRegion, Country, PostalCode, Comments, Fax)" +
				"VALUES (@InstanceID, @Name, @Website, @Email, @Phone, @MobilePhone, @Address1, @Address2, @City, @StateRegion, @Country, @PostalCode, @Comments, @Fax) " +
				"SELECT @@IDENTITY";

			int newCompanyId = Convert.ToInt32(cmd.ExecuteScalar());
			cmd.Parameters.Clear();

			if (!connIsOpen)
				cmd.Connection.Close();

			// The system comment is added after the connection state is restored, through Comments
			// rather than this command.
			Comments.AddCommentToCompany(newCompanyId, 0, "company created", CommentType.System, null);

			return newCompanyId;
		}

		/// <summary>
		/// Overwrites all editable columns of one company. It does not check whether the new name
		/// is already taken.
		/// </summary>
		public static void UpdateCompany(SqlCommand cmd, int companyId, string name, string email, string website, string phone, string mobilePhone, string address1, string address2, string city, string stateRegion, string country, string postalCode, string comments, string fax)
		{
			bool connIsOpen = cmd.Connection.State == ConnectionState.Open;
			if (!connIsOpen) cmd.Connection.Open();

			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@Name", name);
			cmd.Parameters.AddWithValue("@Website", StringUtils.NormalizeHttpAddress(website));
			cmd.Parameters.AddWithValue("@Email", email);
			cmd.Parameters.AddWithValue("@Phone", phone);
			cmd.Parameters.AddWithValue("@MobilePhone", mobilePhone);
			cmd.Parameters.AddWithValue("@Address1", address1);
			cmd.Parameters.AddWithValue("@Address2", address2);
			cmd.Parameters.AddWithValue("@City", city);
			cmd.Parameters.AddWithValue("@StateRegion", stateRegion);
			cmd.Parameters.AddWithValue("@Country", country);
			cmd.Parameters.AddWithValue("@PostalCode", postalCode);
			cmd.Parameters.AddWithValue("@Comments", comments);
			cmd.Parameters.AddWithValue("@Fax", fax);
			cmd.Parameters.AddWithValue("@CompanyID", companyId);

			// The {0} placeholder is replaced with the SET list on the next lines.
			cmd.CommandText =
				"UPDATE crmCompanies SET {0} WHERE CompanyID=@CompanyID";
			string sql = "Name=@Name, Website=@Website, Email=@Email, Phone=@Phone, MobilePhone=@MobilePhone, Address1=@Address1, Address2=@Address2, City=@City, StateRegion=@StateRegion, Country=@Country, PostalCode=@PostalCode, Comments=@Comments, Fax=@Fax";
			cmd.CommandText = String.Format(cmd.CommandText, sql);

			cmd.ExecuteNonQuery();
			cmd.Parameters.Clear();

			if (!connIsOpen)
				cmd.Connection.Close();
		}

		public static int? GetCompanyByName(SqlCommand cmd, string name, int instanceId)
		{
			return GetCompanyByName(cmd, name, instanceId, null);
		}

		/// <summary>
		/// Returns the id of a company with this exact name in the instance, or null when none
		/// exists. excludeCompanyId leaves one company out of the search.
		/// </summary>
		public static int? GetCompanyByName(SqlCommand cmd, string name, int instanceId, int? excludeCompanyId)
		{
			bool connIsOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
			if (!connIsOpen)
				cmd.Connection.Open();

			cmd.Parameters.Clear();

			cmd.CommandText = "SELECT CompanyID FROM crmCompanies WHERE Name=@Name AND InstanceID=@InstanceID";
			cmd.Parameters.AddWithValue("@Name", name);
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);

			if (excludeCompanyId != null)
			{
				cmd.CommandText += " AND CompanyID<>@ExcudeCompanyID";
				cmd.Parameters.AddWithValue("@ExcudeCompanyID", excludeCompanyId.Value);
			}

			object objCompanyId = cmd.ExecuteScalar();

			cmd.Parameters.Clear();

			if (!connIsOpen)
				cmd.Connection.Close();

			// A missing row gives a null scalar, and the as cast then yields null.
			return objCompanyId as int?;
		}

		/// <summary>
		/// Records that a user viewed a company. An existing entry gets the current time. Otherwise
		/// a new entry is inserted, and first, when the user already has exactly five entries,
		/// those with the oldest ViewDate are deleted.
		/// </summary>
		public static void UpdateViewHistory(SqlCommand cmd, int userId, int companyId)
		{
			bool connIsOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
			if (!connIsOpen)
				cmd.Connection.Open();

			cmd.Parameters.Clear();
			cmd.CommandText = "select UserID from crmCompanyViewHistory WHERE CompanyID=@CompanyID AND UserID=@UserID";
			cmd.Parameters.AddWithValue("@UserID", userId);
			cmd.Parameters.AddWithValue("@CompanyID", companyId);

			object exists = cmd.ExecuteScalar();

			if (exists != null)
			{
				cmd.CommandText = "UPDATE crmCompanyViewHistory SET ViewDate=getdate() WHERE CompanyID=@CompanyID AND UserID=@UserID";
				cmd.ExecuteNonQuery();
			}
			else
			{
				cmd.CommandText = "SELECT MIN(ViewDate), COUNT(CompanyID) FROM crmCompanyViewHistory WHERE UserID=@UserID";
				var dr = cmd.ExecuteReader();
				dr.Read();

				// MIN and COUNT always return one row. With no history, count is 0 and oldestTime
				// is DBNull.
				object oldestTime = dr[0];
				var count = Convert.ToInt32(dr[1]);
				// The reader must be closed before the same command executes again.
				dr.Close();

				if (count == 5)
				{
					cmd.CommandText = "DELETE FROM crmCompanyViewHistory WHERE UserID=@UserID AND ViewDate=@ViewDate";
					cmd.Parameters.AddWithValue("@ViewDate", oldestTime);

					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "INSERT INTO crmCompanyViewHistory (UserID, CompanyID) VALUES (@UserID, @CompanyID)";
				cmd.ExecuteNonQuery();
			}

			if (!connIsOpen)
				cmd.Connection.Close();
		}

	}
}

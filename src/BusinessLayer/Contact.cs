/*
 * Reads and writes CRM contacts and leads, which share the crmContacts table and differ only by
 * the IsLead flag. Methods either open their own connection or work on a SqlCommand passed in by
 * the caller. Those that take a caller's command open its connection only if it was closed, close
 * it again only in that case, and clear Parameters so leftover values don't clash with the next
 * query. Whether a contact has an avatar is cached in HttpRuntime.Cache for 15 minutes, and the
 * image setters remove that entry so the next lookup goes back to the database.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Caching;
using Dapper;

namespace ZendeBex.BusinessLayer
{
    /// <summary>
    /// Holds a contact's name and ID, but every method here is static and works on database rows
    /// rather than on these fields.
    /// </summary>
    public struct Contact
    {
        public string FirstName;
        public string LastName;
        public int ContactID;

        /// <summary>
        /// Returns the contact's Email, or null when no row matches, because FirstOrDefault on an
        /// empty result gives null.
        /// </summary>
        public static string GetContactEmail(int contactId)
        {
            using (var c = NorviNix.DBUtils.GetNewOpenConnection())
            {
                return c.Query<string>("SELECT Email FROM crmContacts WHERE ContactID=@ContactID", new {contactId}).FirstOrDefault();
            }
        }

        /// <summary>
        /// The full name is joined in SQL with one space; under SQL Server's default null handling
        /// a NULL FirstName or LastName makes the whole Name NULL. Returns null when no row
        /// matches.
        /// </summary>
        public static string GetContactFullName(int contactId)
        {
            using (var c = NorviNix.DBUtils.GetNewOpenConnection())
            {
                return c.Query<string>("SELECT FirstName + ' ' + LastName as 'Name' FROM crmContacts WHERE ContactID=@ContactID", new { contactId }).FirstOrDefault();
            }
        }

        /// <summary>
        /// A null userId writes NULL to AssignedToUserID, which clears the assignment.
        /// </summary>
        public static void AssignContactToUser(int contactId, int? userId)
        {
            using (var c = NorviNix.DBUtils.GetNewOpenConnection())
            {
                c.Execute("UPDATE crmContacts SET AssignedToUserID=@AssignedToUserID WHERE ContactID=@ContactID",
                    new {contactId, AssignedToUserID = userId});
            }
        }

        /// <summary>
        /// Returns the ContactID for an email, or 0 when none is found. With an instance,
        /// ExecuteScalar takes the first matching row. Without one, every match across all
        /// instances is read, and an ID is returned only when exactly one row matches; two
        /// instances holding the same email give 0.
        /// </summary>
        public static int GetContactIdByEmail(string email, int? instanceId)
        {
            object idobj = null;

            using (var cmd = NorviNix.DBUtils.GetNewCommandObject())
            {
                if (instanceId.HasValue)
                {
                    cmd.CommandText = "SELECT ContactID FROM crmContacts WHERE Email=@Email and InstanceID=@InstanceID";
                    cmd.Parameters.AddWithValue("@Email", email);
                    cmd.Parameters.AddWithValue("@InstanceID", instanceId);
                    cmd.Connection.Open();
                    idobj = cmd.ExecuteScalar();
                    cmd.Connection.Close();
                }
                else
                {
                    //see if there's a single account with this email address (very-very-very unlikely, but just in case)
                    cmd.CommandText = "SELECT ContactID FROM crmContacts WHERE Email=@Email";

                    cmd.Parameters.AddWithValue("@Email", email);

                    cmd.Connection.Open();
                    // The reader is read to the end so that count covers every match; idobj ends
                    // up holding the last row's ID.
                    var reader = cmd.ExecuteReader();
                    int count = 0;
                    while (reader.Read())
                    {
                        count++;
                        idobj = reader["ContactID"];
                    }

                    if (count > 1) //bad
                        idobj = null;

                    cmd.Connection.Close();
                }
            }

            // idobj is null both when nothing matched and when several rows matched without an
            // instance, so both cases return 0.
            if (idobj != null)
                return Convert.ToInt32(idobj);
            return 0;
        }

        public static int GetContactsCount(int instanceId, SqlCommand cmd)
        {
            var wasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
            if (!wasOpen)
                cmd.Connection.Open();

            cmd.Parameters.Clear();
            cmd.CommandText = "SELECT COUNT(ContactID) FROM crmContacts WHERE InstanceID=@InstanceID AND IsLead=0";
            cmd.Parameters.AddWithValue("@InstanceID", instanceId);
            var n = cmd.ExecuteScalar() as int?;

            cmd.Parameters.Clear();
            if (!wasOpen)
                cmd.Connection.Close();

            if (!n.HasValue)
                return 0;
            return n.Value;
        }
        /// <summary>
        /// Same steps as GetContactsCount, but counts rows with IsLead=1; the two methods differ
        /// only in that flag.
        /// </summary>
        public static int GetLeadsCount(int instanceId, SqlCommand cmd)
        {
            var wasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
            if (!wasOpen)
                cmd.Connection.Open();

            cmd.Parameters.Clear();
            cmd.CommandText = "SELECT COUNT(ContactID) FROM crmContacts WHERE InstanceID=@InstanceID AND IsLead=1";
            cmd.Parameters.AddWithValue("@InstanceID", instanceId);
            var n = cmd.ExecuteScalar() as int?;

            cmd.Parameters.Clear();
            if (!wasOpen)
                cmd.Connection.Close();

            if (!n.HasValue)
                return 0;
            return n.Value;
        }

        /// <summary>
        /// Builds and runs the list query and returns all rows as a DataTable. customFieldNames
        /// receives the display names of the custom-field columns added, in the order they were
        /// appended. Optional filters are a tag, an assignee and the subscribers-only setting, and
        /// either leads or contacts are returned. sortColumnName defaults to "Name", and a leading
        /// "-" means descending: "-LatestNoteDate" gives ORDER BY [LatestNoteDate] DESC.
        /// </summary>
        public static System.Data.DataTable GetContacts(
            int instanceId,
            out System.Collections.Generic.List<string> customFieldNames,
            string strTagId = null,
            string strUserId = null,
            string sortColumnName = null,
            System.Collections.Generic.List<int> customFieldsToShow = null,
            bool leads = false
            )
        {
            using (SqlCommand cmd = NorviNix.DBUtils.GetNewCommandObject())
            using (cmd.Connection)
            {
                var mainSelect =
                    @"SELECT crmContacts.*, crmContacts.FirstName+' '+crmContacts.LastName as Name, crmCompanies.Name as CompanyName, crmCompanies.CompanyID,
					crmCompanies.Address1 + ' ' + crmCompanies.Address2 as Address,
					crmComments.CommentDate AS LatestNoteDate, crmComments.Body AS LatestNote,
					crmUsers.UserName AS AssigneeUsername, crmUsers.UserID ";
                var joins = @" FROM crmContacts
					LEFT JOIN crmCompanies ON crmContacts.CompanyID=crmCompanies.CompanyID
					LEFT JOIN crmComments ON crmComments.CommentID=crmContacts.LatestCommentID
					LEFT JOIN crmUsers ON crmUsers.UserID=crmContacts.AssignedToUserID ";

                // An out parameter must be assigned on every path, so the list is created first;
                // it stays empty when customFieldsToShow is null.
                customFieldNames = new System.Collections.Generic.List<string>();

                if (customFieldsToShow != null)
                {
                    // Each selected field gets its own aliased join, so several fields can be
                    // shown at once: FieldID 7 joins crmCustomFieldContactValues_7 limited to
                    // FieldID=7 and adds one column.
                    foreach (System.Data.DataRow cfRow in CustomFields.GetFieldsForCompaniesOrContacts(NorviNix.Instance.CurrentInstanceID, false, true, false).Rows)
                    {
                        string fieldId = cfRow["FieldID"].ToString();
                        if (customFieldsToShow.Contains(int.Parse(fieldId)))
                        {
                            var fieldName = cfRow["FieldName"].ToString().Trim();
                            // The column alias is written in single quotes, so single quotes in
                            // the name are doubled: Owner's Car becomes 'Owner''s Car'.
                            // customFieldNames receives the unescaped name, which matches the
                            // column name in the returned table.
                            var fieldNameSqlSafe = fieldName.Replace("'", "''");

                            joins += " LEFT JOIN crmCustomFieldContactValues crmCustomFieldContactValues_" + fieldId + " ON crmCustomFieldContactValues_" + fieldId + ".ContactID = crmContacts.ContactID AND crmCustomFieldContactValues_" + fieldId + ".FieldID=" + fieldId + " ";
                            // For option fields the stored value is an option ID, so it is joined to the
                            // option table to show the option text instead of the number.
                            if (Convert.ToInt32(cfRow["Type"]) == (int)CustomFieldType.SelectionCombo) //dropdown?
                            {
                                joins += " LEFT JOIN crmCustomFieldOptions crmCustomFieldOptions_" + fieldId + " ON crmCustomFieldOptions_" + fieldId + ".FieldID=" + fieldId + " AND crmCustomFieldOptions_" + fieldId + ".OptionID=cast(crmCustomFieldContactValues_" + fieldId + ".Value as int) ";
                                mainSelect += " , crmCustomFieldOptions_" + fieldId + ".OptionValue AS '" + fieldNameSqlSafe + "' ";
                            }
                            else
                                mainSelect += ", crmCustomFieldContactValues_" + fieldId + ".Value AS '" + fieldNameSqlSafe + "' ";
                            customFieldNames.Add(fieldName);
                        }
                    }
                }

                cmd.Parameters.Clear();
                // Every filter after this base condition is appended with AND.
                cmd.CommandText = mainSelect + joins + " WHERE crmContacts.InstanceID=" + NorviNix.Instance.CurrentInstanceID;

                // The tag and user IDs arrive as strings. Null or empty skips the filter; any
                // other value goes through Convert.ToInt32, which throws before the query runs if
                // the text is not a number.
                if (!string.IsNullOrEmpty(strTagId))
                {
                    //add custom filtering
                    int tagId = Convert.ToInt32(strTagId);
                    cmd.CommandText += " AND crmContacts.ContactID IN (SELECT ContactID FROM crmContactTags WHERE TagID=@TagID)";
                    cmd.Parameters.AddWithValue("@TagID", tagId);
                }

                if (!string.IsNullOrEmpty(strUserId))
                {
                    Int32 userId = Convert.ToInt32(strUserId);
                    cmd.CommandText += " AND crmContacts.AssignedToUserID=@UserID";
                    cmd.Parameters.AddWithValue("@UserID", userId);
                }

                //if settings say "only show subscribers to entity" - we need to filter by this setting
                if (Settings.GetParticularInstanceSettingsObject(instanceId).ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
                {
                    // Non-admins see only contacts assigned to them or ones they subscribe to;
                    // @CurrUserID is used in both places.
                    cmd.CommandText += " AND (crmContacts.AssignedToUserID=@CurrUserID OR crmContacts.ContactID IN (SELECT ContactID FROM crmContactSubscribers WHERE UserID=@CurrUserID)) ";
                    cmd.Parameters.AddWithValue("@CurrUserID", User.CurrentUserID);
                }

                // leads is sent as a bit, so one call returns either leads or contacts, never
                // both.
                cmd.CommandText += " AND crmContacts.IsLead=@IsLead ";
                cmd.Parameters.AddWithValue("@IsLead", leads);

                if (sortColumnName == null)
                    sortColumnName = "Name";
                //sorting
                var desc = sortColumnName.StartsWith("-");
                if (desc)
                    sortColumnName = sortColumnName.Substring(1);

                // The name is wrapped in brackets, with any ']' doubled so it stays one
                // identifier: a]b becomes [a]]b]. Any column of the result can be used, including
                // the Name alias and custom-field aliases.
                cmd.CommandText += @" ORDER BY [" + sortColumnName.Replace("]", "]]") + @"]";
                if (desc)
                    cmd.CommandText += " DESC";

                //go!
                cmd.Connection.Open();
                var rdr = cmd.ExecuteReader();
                var dtbl = new System.Data.DataTable();
                // Load reads every row into memory, so the reader and the connection can be closed
                // before the table is returned.
                dtbl.Load(rdr);
                rdr.Close();
                cmd.Connection.Close();
                return dtbl;
            }
        }

        /// <summary>
        /// Deletes the contact with all of its dependent rows in one batch, child tables first and
        /// crmContacts last. Task comments go before tasks because their subquery finds them
        /// through crmTasks.
        /// </summary>
        public static void DeleteContact(int contactId)
        {
            using (SqlCommand cmd = NorviNix.DBUtils.GetNewCommandObject())
            {
                cmd.Connection.Open();

                cmd.CommandText = @"DELETE FROM crmComments WHERE ContactID=@ContactID
				DELETE FROM crmContactTags WHERE ContactID=@ContactID
				DELETE FROM crmTaskComments WHERE TaskID IN (SELECT TaskID FROM crmTasks WHERE ContactID=@ContactID)
				DELETE FROM crmTasks WHERE ContactID=@ContactID
				DELETE FROM crmContactImages WHERE ContactID=@ContactID
				DELETE FROM crmProjectContacts WHERE ContactID=@ContactID
				DELETE FROM crmContactViewHistory WHERE ContactID=@ContactID
				DELETE FROM crmContactSubscribers WHERE ContactID=@ContactID
				DELETE FROM crmCustomFieldContactValues WHERE ContactID=@ContactID
				DELETE FROM crmContacts WHERE ContactID=@ContactID";

                cmd.Parameters.AddWithValue("@ContactID", contactId);
                cmd.ExecuteNonQuery();
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// Returns the avatar URL: the handler URL when crmContactImages has a row for the contact,
        /// otherwise the default image. The caller's command is used only on a cache miss. Its
        /// connection is restored to its earlier state, and its CommandText is replaced without
        /// clearing Parameters.
        /// </summary>
        public static string GetContactImagePath(int contactId, SqlCommand cmd)
        {
            var cacheKey = "ContactCustomAvatar" + contactId;
            bool exists;
            var cache = HttpRuntime.Cache[cacheKey];
            if (cache != null)
                exists = (bool)cache;
            else
            {
                //get from db
                var wasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
                if (!wasOpen)
                    cmd.Connection.Open();

                cmd.CommandText = "SELECT ContactID FROM crmContactImages WHERE ContactID=" + contactId;
                exists = cmd.ExecuteScalar() != null;

                if (!wasOpen)
                    cmd.Connection.Close();

                // The existence flag expires 15 minutes after it is stored, with no sliding
                // renewal. Image changes show up earlier only because the setters remove this key.
                HttpRuntime.Cache.Add(cacheKey, exists, null, DateTime.Now.AddMinutes(15), Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
              
            }

            if (exists)
                return "AvatarImage.ashx?ContactID=" + contactId;

            return "images/contact.gif"; //does not exist
        }

        /// <summary>
        /// A null postedFile does nothing. A blank file name deletes the stored image. Otherwise
        /// the bytes are read and passed to the byte-array overload, which enforces the size limit.
        /// </summary>
        public static void SetContactImage(int contactId, System.Web.HttpPostedFile postedFile)
        {
            if (postedFile != null)
            {
                if (postedFile.FileName.Trim() == "")
                {
                    DeleteContactImage(contactId);
                }
                else
                {
                    //parse the file name from the full path as provided by the client
                    string fileName = postedFile.FileName.Substring(postedFile.FileName.LastIndexOf("\\") + 1);
                    // The buffer is sized from ContentLength and filled with a single Read call.
                    int fileSize = postedFile.ContentLength;
                    byte[] imageData = new byte[fileSize];
                    postedFile.InputStream.Read(imageData, 0, fileSize);
                    SetContactImage(contactId, fileName, imageData);
                }
            }
        }

        /// <summary>
        /// Removes the image row and both cache entries, so the next GetContactImagePath queries
        /// again and returns the default image.
        /// </summary>
        public static void DeleteContactImage(int contactId)
        {
            using (SqlCommand cmd = NorviNix.DBUtils.GetNewCommandObject())
            {
                cmd.Connection.Open();

                cmd.CommandText = "DELETE FROM crmContactImages WHERE ContactID=" + contactId;
                cmd.ExecuteNonQuery();

                cmd.Connection.Close();
                HttpRuntime.Cache.Remove("contactImage" + contactId);
                HttpRuntime.Cache.Remove("ContactCustomAvatar" + contactId);
            }
        }

        /// <summary>
        /// The 25000-byte limit is checked first, so too-large data throws even when fileName is
        /// empty. A null or blank fileName writes nothing and only clears the contactImage entry.
        /// Otherwise the existing row is deleted and a new one inserted on the same open
        /// connection, which leaves one image row per contact.
        /// </summary>
        public static void SetContactImage(int contactId, string fileName, byte[] fileData)
        {
            if (fileData.Length > 25000)
                throw new ArgumentException("the image size should be 25kb max");

            if (fileName != null && fileName.Trim() != "")
            {
                using (SqlCommand cmd = NorviNix.DBUtils.GetNewCommandObject())
                {
                    cmd.Connection.Open();

                    cmd.CommandText = "DELETE FROM crmContactImages WHERE ContactID=" + contactId;
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "INSERT INTO crmContactImages (ContactID, ImageFileName, ImageFileData) VALUES (@ContactID, @ImageFileName, @ImageFileData)";

                    cmd.Parameters.AddWithValue("@ContactID", contactId);
                    cmd.Parameters.AddWithValue("@ImageFileName", fileName);
                    cmd.Parameters.AddWithValue("@ImageFileData", fileData);

                    cmd.ExecuteNonQuery();
                    cmd.Connection.Close();
                }
                // Both cache entries are dropped after the write, so the next GetContactImagePath
                // finds the new row.
                HttpRuntime.Cache.Remove("contactImage" + contactId);
                HttpRuntime.Cache.Remove("ContactCustomAvatar" + contactId);
            }

            //this will remove the cached file - which will cause asp.net to get "binary" data
            //or get from the DB if it's not in the cache
            HttpRuntime.Cache.Remove("contactImage" + contactId);
        }

        /// <summary>
        /// Clears IsLead, then logs a system comment. The comment is added after the connection has
        /// been disposed, through the Comments call.
        /// </summary>
        public static void ConvertLead(int contactId, int userId)
        {
            using (var c = NorviNix.DBUtils.GetNewOpenConnection())
            {
                c.Execute("UPDATE crmContacts SET IsLead=0 WHERE ContactID=@contactId", new { contactId });
            }

            Comments.AddCommentToContact(contactId, userId, "lead converted to contact", CommentType.System, null);
        }

        /// <summary>
        /// Inserts a contact or lead and returns its new ID, after a cap check. The cap counts
        /// every row in crmContacts, across all instances and including leads. Any error from that
        /// count is swallowed and leaves count at 0. With 5 or more rows, a message is written and
        /// the response ended. Response.End normally aborts the request, so the return of 0 is
        /// mainly reached when there is no HttpContext.
        /// </summary>
        public static int CreateContact(SqlCommand cmd, int instanceId, int userId, int companyId, string firstName,
            string lastName, string title, string email, string phone, string mobilePhone, string address1, string address2,
            string city, string stateRegion, string country, string postalCode, string comments, string fax, bool isLead)
        {
            var wasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
            if (!wasOpen)
                cmd.Connection.Open();

            cmd.CommandText = "SELECT COUNT(ContactID) FROM crmContacts";
            int count = 0;
            try
            {
                count = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch { }

            if (count >= 5)
            {
                if (!wasOpen)
                    cmd.Connection.Close();

                if (HttpContext.Current != null)
                {
                    HttpContext.Current.Response.Write("Only 5 contacts allowed in the trial version.");
                    HttpContext.Current.Response.End();
                }
                return 0;
            }

            // Parameters are cleared so none from the caller's earlier use are sent with the
            // insert.
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@InstanceID", instanceId);
            // A companyId of 0 is stored as NULL, meaning no company; UpdateContact and
            // UpdateContactCompany do the same.
            cmd.Parameters.AddWithValue("@CompanyID", companyId == 0 ? DBNull.Value : (object)companyId);
            cmd.Parameters.AddWithValue("@FirstName", firstName);
            cmd.Parameters.AddWithValue("@LastName", lastName);
            cmd.Parameters.AddWithValue("@Title", title);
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
            cmd.Parameters.AddWithValue("@IsLead", isLead);

            // The batch inserts and then selects @@IDENTITY, the last identity value made in this
            // session, which ExecuteScalar reads as the new ID.
            cmd.CommandText = @"INSERT INTO crmContacts ([InstanceID], CompanyID, FirstName, LastName, Title, Email, Phone, MobilePhone, Address1, Address2, City, StateRegion, Country, PostalCode, Comments, Fax, IsLead)
							VALUES (@InstanceID, @CompanyID, @FirstName, @LastName, @Title, @Email, @Phone, @MobilePhone, @Address1, @Address2, @City, @StateRegion, @Country, @PostalCode, @Comments, @Fax, @IsLead) SELECT @@IDENTITY";
            int newId = Convert.ToInt32(cmd.ExecuteScalar());

            cmd.Parameters.Clear();
            if (!wasOpen)
                cmd.Connection.Close();

            // Logs "lead created" or "contact created" as a system comment.
            Comments.AddCommentToContact(newId, userId, (isLead ? "lead" : "contact") + " created" , CommentType.System, null);

            return newId;
        }

        /// <summary>
        /// Overwrites every editable column, including IsLead and LeadStatus (stored as the enum's
        /// int), on the caller's command. InstanceID and AssignedToUserID are not changed.
        /// </summary>
        public static void UpdateContact(
            SqlCommand cmd,
            int contactId, int companyId, string firstName, string lastName, string title, string email, string phone,
            string mobilePhone, string address1, string address2, string city, string stateRegion, string country,
            string postalCode, string comments, string fax, bool isLead, LeadStatus leadStatus)
        {
            var wasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
            if (!wasOpen)
                cmd.Connection.Open();

            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@CompanyID", companyId == 0 ? DBNull.Value : (object)companyId);
            cmd.Parameters.AddWithValue("@FirstName", firstName);
            cmd.Parameters.AddWithValue("@LastName", lastName);
            cmd.Parameters.AddWithValue("@Title", title);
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
            cmd.Parameters.AddWithValue("@ContactID", contactId);
            cmd.Parameters.AddWithValue("@Fax", fax);
            cmd.Parameters.AddWithValue("@IsLead", isLead);
            cmd.Parameters.AddWithValue("@LeadStatus", (int)leadStatus);

            cmd.CommandText = @"UPDATE crmContacts SET CompanyID=@CompanyID,
							FirstName=@FirstName, LastName=@LastName, Title=@Title, Email=@Email,
							Phone=@Phone, MobilePhone=@MobilePhone, Address1=@Address1, Address2=@Address2,
							City=@City, StateRegion=@StateRegion, Country=@Country, PostalCode=@PostalCode, Comments=@Comments, Fax=@Fax, LeadStatus=@LeadStatus, IsLead=@IsLead
							WHERE ContactID=@ContactID";
            cmd.ExecuteNonQuery();

            cmd.Parameters.Clear();
            if (!wasOpen)
                cmd.Connection.Close();
        }

        /// <summary>
        /// Changes only CompanyID; passing 0 sets it to NULL.
        /// </summary>
        public static void UpdateContactCompany(SqlCommand cmd, int contactId, int companyId)
        {
            var wasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
            if (!wasOpen)
                cmd.Connection.Open();

            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@CompanyID", companyId == 0 ? DBNull.Value : (object)companyId);
            cmd.Parameters.AddWithValue("@ContactID", contactId);
            cmd.CommandText = @"UPDATE crmContacts SET CompanyID=@CompanyID	WHERE ContactID=@ContactID";
            cmd.ExecuteNonQuery();

            cmd.Parameters.Clear();
            if (!wasOpen)
                cmd.Connection.Close();
        }

        /// <summary>
        /// Keeps a per-user recently-viewed list. If this user already has a row for this contact,
        /// its ViewDate is set to now. Otherwise, when the user has exactly 5 rows, the rows with
        /// the earliest ViewDate are deleted before the insert: with 5 entries, viewing a sixth
        /// contact drops the oldest and the list stays at 5. If several rows share that earliest
        /// date, all of them are deleted.
        /// </summary>
        public static void UpdateViewHistory(SqlCommand cmd, int userId, int contactId)
        {
            var wasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
            if (!wasOpen)
                cmd.Connection.Open();

            cmd.Parameters.Clear();
            cmd.CommandText = @"select UserID from crmContactViewHistory WHERE ContactID=@ContactID AND UserID=@UserID";
            cmd.Parameters.AddWithValue("@UserID", userId);
            cmd.Parameters.AddWithValue("@ContactID", contactId);

            if (cmd.ExecuteScalar() != null)
            {
                cmd.CommandText = @"UPDATE crmContactViewHistory SET ViewDate=getdate() WHERE ContactID=@ContactID AND UserID=@UserID";
                cmd.ExecuteNonQuery();
            }
            else
            {
                // An aggregate without GROUP BY always returns one row, so Read needs no check.
                // MIN is DBNull when the user has no rows, but it is used only when the count is
                // 5.
                cmd.CommandText = @"SELECT MIN(ViewDate), COUNT(ContactID) FROM crmContactViewHistory WHERE UserID=@UserID";
                var reader = cmd.ExecuteReader();
                reader.Read();
                var earliestViewDate = reader[0];
                var countOfRecords = Convert.ToInt32(reader[1]);
                reader.Close();

                if (countOfRecords == 5)
                {
                    cmd.CommandText = "DELETE FROM crmContactViewHistory WHERE UserID=@UserID AND ViewDate=@ViewDate";
                    cmd.Parameters.AddWithValue("@ViewDate", earliestViewDate);
                    cmd.ExecuteNonQuery();
                }

                // The insert supplies only UserID and ContactID, so ViewDate comes from whatever
                // the table supplies.
                cmd.CommandText = "INSERT INTO crmContactViewHistory (UserID, ContactID) VALUES (@UserID, @ContactID)";
                cmd.ExecuteNonQuery();
            }

            if (!wasOpen)
                cmd.Connection.Close();
        }

        /// <summary>
        /// Same lookup with no contact excluded.
        /// </summary>
        public static int? GetContactByName(SqlCommand cmd, string firstName, string lastName, int instanceId)
        {
            return GetContactByName(cmd, firstName, lastName, instanceId, null);
        }

        /// <summary>
        /// Finds a contact with exactly this first and last name in the instance and returns the
        /// first matching ID, or null when there is none. excludeContactId keeps a contact from
        /// matching itself: when renaming contact 12, pass 12.
        /// </summary>
        public static int? GetContactByName(SqlCommand cmd, string firstName, string lastName, int instanceId, int? excludeContactId)
        {
            var wasOpen = cmd.Connection.State == System.Data.ConnectionState.Open;
            if (!wasOpen)
                cmd.Connection.Open();

            cmd.Parameters.Clear();
            cmd.CommandText = @"SELECT ContactID FROM crmContacts WHERE FirstName=@FirstName AND LastName=@LastName AND InstanceID=@InstanceID";
            cmd.Parameters.AddWithValue("@FirstName", firstName);
            cmd.Parameters.AddWithValue("@LastName", lastName);
            cmd.Parameters.AddWithValue("@InstanceID", instanceId);
            if (excludeContactId.HasValue)
            {
                cmd.CommandText += " AND ContactID<>@ExcudeContactID";
                cmd.Parameters.AddWithValue("@ExcudeContactID", excludeContactId.Value);
            }
            var res = cmd.ExecuteScalar();

            cmd.Parameters.Clear();
            if (!wasOpen)
                cmd.Connection.Close();

            return res as int?;
        }
    }
}

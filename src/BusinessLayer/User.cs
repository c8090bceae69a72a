/*
 * Reads and writes user rows in crmUsers, scoped by instance ID, and keeps per-user grid column
 * preferences in crmUserGridColumns. CurrentUserID turns the authenticated identity into a row ID
 * and caches it in Session["crmUserID"]. For a Windows principal with no row, it creates one from
 * directory properties; a disabled Windows user gets an access-denied response instead. Each
 * resolved user's last-seen time and IP are written at most once per five minutes per session.
 * UserInfo is the row shape Dapper maps into, and UserGridColumnsSettings loads its flags in the
 * constructor and writes them back through SaveToDatabase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using ZendeBex.BusinessLayer;
using NorviNix;
using System.Data;
using System.Web.UI.WebControls;
using System.Security.Principal;
using Dapper;

namespace ZendeBex.BusinessLayer
{
	public class User
	{
		/// <summary>
		/// The leading empty item with value "" gives a "nobody assigned" choice; after it come the
		/// current instance's non-disabled users, with the username as text and the user ID as
		/// value.
		/// </summary>
		public static void FillUsersDropDown(DropDownList ddlAssignTo)
		{
			ddlAssignTo.Items.Clear();
			ddlAssignTo.Items.Add(new ListItem("", ""));
			
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				foreach (var user in conn.Query<UserInfo>("SELECT UserID, UserName FROM crmUsers WHERE Disabled=0 AND InstanceID=" + Instance.CurrentInstanceID))
				{
					ddlAssignTo.Items.Add(new ListItem(user.Username, user.UserID.ToString()));
				}
			}
		}

		public static int CurrentUserID
		{
			// Returns 0 for anonymous requests, for an expired instance and for identities with no
			// row, and 0 means "no user" everywhere in this class; the session check comes before
			// the expiry check, so a session already holding an ID keeps returning it.
			get
			{
				var context = HttpContext.Current;

				if (!context.User.Identity.IsAuthenticated)
					return 0;

				// The cast expects a boxed int, so anything else stored under this key by the
				// setter throws here.
				if (context.Session["crmUserID"] != null)
					return (int)context.Session["crmUserID"];

				if (Instance.IsCurrentInstanceExpired())
					return 0; //no user for this instance

				var username = context.User.Identity.Name;
				// GetUserIDByUsername yields 0 when no row matches, which is what makes the
				// Windows branch below treat the identity as new.
				var userId = GetUserIDByUsername(username, Instance.CurrentInstanceID);
				if (context.User is WindowsPrincipal)
				{
					//do a bullet-proof checkup (i.e. create a user in crmUsers if not there)
					//only for NTLM users
					if (userId == 0) //hmmm, new user???
					{
						string email, firstName, lastName, phone, location;
						byte[] objectGuid;

						string sid, commonName;//returned values are not used
						// Only email, names, phone and location are used; sid, commonName and
						// objectGuid are discarded.
						ADUtils.GetUserPropertiesFromAD(username, out email, out firstName, out lastName, out phone, out location, out sid, out commonName, out objectGuid);//get user properties from AD
						// AddNewUser hashes the empty password and throws ArgumentException when
						// the email already belongs to another user in this instance; that
						// exception leaves this getter.
						userId = AddNewUser(username, String.Empty, email, firstName, lastName, phone, location, Instance.CurrentInstanceID);//add user to crmUsers
					}
					else if(!IsEnabled(userId)) //disabled user
					{
						context.Response.Write("Access denied, disabled user.");
						// Response.End stops the request; the return keeps the getter well-formed
						// if execution continues.
						context.Response.End();
						return 0;
					}

					// In this branch userId is either an existing enabled user or the one just
					// added.
					context.Session["crmUserID"] = userId;

					//update last seen date if possible
					if (userId != 0)
						UpdateLastSeenDate(userId, context.Request.UserHostAddress);
					
					return userId; //ret user id
				}
				else
				{
					// Storing null rather than 0 makes the next request repeat the lookup instead
					// of caching an unknown user.
					context.Session["crmUserID"] = userId == 0 ? null : (object)userId;
					//update last seen date if possible
					if (userId != 0)
						UpdateLastSeenDate(userId, context.Request.UserHostAddress);
					return userId;
				}
			}
			set
			{
				// No validation: a later get casts this value to int, so only an int or null keeps
				// that working.
				HttpContext.Current.Session["crmUserID"] = value;
			}
		}

		/// <summary>
		/// LastSeen is written with GetCurrTime (server time plus the configured offset), while the
		/// throttle below uses plain DateTime.Now on both sides.
		/// </summary>
		private static void UpdateLastSeenDate(int userId, string ipAddress)
		{
			//this is just the only place where I know for sure that a user has done something in CRM
			//so keep track of his last seen date
			
			if (HttpContext.Current != null && HttpContext.Current.Session != null) //fix for the SP Hosting
			{
				var lastSeenWrite = HttpContext.Current.Session["LastSeenWrite"] as DateTime?;
				var minutesAgo = DateTime.Now.AddMinutes(-5);

				// A missing session value gives null, and a lifted comparison with null is false,
				// so the first call writes. Example: last write at 10:00; a call at 10:03 sees a
				// cutoff of 09:58 and skips, while a call at 10:06 sees 10:01 and writes.
				if(lastSeenWrite > minutesAgo) 
					return; //do not write to DB for every click

				using (var cmd = DBUtils.GetNewCommandObject(null))
				using (cmd.Connection)
				{
					cmd.CommandText = "UPDATE crmUsers SET LastSeen=@LastSeen, IPAddress=@IPAddress WHERE UserID=@UserID";
					cmd.Parameters.AddWithValue("@LastSeen", VariousUtils.GetCurrTime());
					cmd.Parameters.AddWithValue("@UserID", userId);
					cmd.Parameters.AddWithValue("@IPAddress", (ipAddress ?? ""));
					cmd.Connection.Open();
					cmd.ExecuteNonQuery();
					cmd.Connection.Close();
				}

				// The throttle lives in the session, so two sessions of one user each write on
				// their own schedule.
				HttpContext.Current.Session["LastSeenWrite"] = DateTime.Now;
			}
		}

		public static bool IsAdmin(int userID)
		{
			if (userID == 0) //anonymous users are not admins
				return false;

			using (var conn = DBUtils.GetNewOpenConnection())
			{				
				// FirstOrDefault on bool gives false when no row matches, so a user ID from
				// another instance is not an admin here.
				return conn.Query<bool>("SELECT IsAdministrator FROM crmUsers WHERE UserID=" + userID + " AND InstanceID=" + Instance.CurrentInstanceID).FirstOrDefault();
			}
		}

		private static bool IsEnabled(int userID)
		{
			if (userID == 0) //anonymous users should be forbidden
				return false;

			using (var conn = DBUtils.GetNewOpenConnection())
			{
				// ~ flips the Disabled bit, so 1 means enabled; no row yields false. Unlike
				// IsAdmin, this query does not filter by instance.
				return conn.Query<bool>("SELECT ~Disabled FROM crmUsers WHERE UserID=" + userID).FirstOrDefault();
			}
		}

		public static bool IsCurrentUserAdmin()
		{
			//use the result stored for this request, if any
			bool? result = HttpContext.Current.Items["IsCurrentUserAdmin"] as bool?;
			if (result == null)
				result = IsAdmin(CurrentUserID);
			return result.Value;
		}

		public static int AddNewUser(string username, string password, string email, string firstName, string lastName, string phone, string location, int instanceId)
		{
			// Username must be unique within the instance; the ID read back after the insert
			// relies on this, because it is looked up by username and instance.
			if (GetUserIDByUsername(username, instanceId) != 0)
			{
				//username has been taken
				throw new ArgumentException("Username already taken");
			}
			else
			{
				// email must be non-null; "" skips the check and so does whitespace, because
				// GetUserIDByEmail returns 0 for it. The stored email is lowercased, matching how
				// GetUserIDByEmail searches.
				if (email != "" && GetUserIDByEmail(email, instanceId) != 0)
					throw new ArgumentException("Email already taken");

				//Great, username is unique
				using (var conn = DBUtils.GetNewOpenConnection())
				{
					//add the user to DB
					conn.Execute(@"INSERT INTO crmUsers (Username, Email, Password, FirstName, LastName, Phone, Location, InstanceID, Notes)
					VALUES (@Username, @Email, @Password, @FirstName, @LastName, @Phone, @Location, @InstanceID, @Notes)",
						  new
						  {
						      Username = username,
						      Email = email.ToLower(),
						      Password = CryptoUtils.MD5Hash(password),
						      FirstName = firstName,
							  LastName = lastName,
							  Phone = phone,
							  Location = location,
							  Notes = "",
							  InstanceId = instanceId
						  });

					//we need the ID of newly added user
					return conn.Query<int>("SELECT UserID FROM crmUsers WHERE Username=@Username AND InstanceID=@InstanceID",
									new
										{
											Username = username,
											InstanceID = instanceId
										}).First();
				}
			}
		}

		public static string GetUserSignature(int userId)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				// Null when no row matches or when the column itself is NULL.
				return conn.Query<string>("SELECT EmailSignature FROM crmUsers WHERE UserID=" + userId).FirstOrDefault();
			}
		}

		public static void UpdateUser(int userID, string username, string email, string firstName, string lastName, string notes, string phone, string location, bool? disabled, string emailSignature)
		{
			// The email is updated first, on its own connection; UpdateUserEmail also returns
			// false for an unknown userID, which surfaces here as EmailAlreadyTakenException. If
			// the later UPDATE fails, the new email stays.
			if (!UpdateUserEmail(userID, email))
				throw new EmailAlreadyTakenException();
			
			using (var cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{
				cmd.CommandText = "UPDATE crmUsers SET UserName=@UserName, FirstName=@FirstName, LastName=@LastName, Phone=@Phone, Location=@Location ";
			
				// A null notes, emailSignature or disabled leaves that column unchanged. Example:
				// notes null, signature "x", disabled true gives "... Location=@Location ,
				// EmailSignature=@EmailSignature , Disabled=@Disabled WHERE UserID=5".
				if (notes != null)
				{
					cmd.CommandText += ", Notes=@Notes";
					cmd.Parameters.AddWithValue("@Notes", notes);
				}

				if (emailSignature != null)
				{
					cmd.CommandText += ", EmailSignature=@EmailSignature ";
					cmd.Parameters.AddWithValue("@EmailSignature", emailSignature);
				}

				if (disabled != null)
				{
					cmd.CommandText += ", Disabled=@Disabled";
					cmd.Parameters.AddWithValue("@Disabled", disabled.Value);
				}
			
				cmd.Parameters.AddWithValue("@UserName", username);
				cmd.Parameters.AddWithValue("@FirstName", firstName);
				cmd.Parameters.AddWithValue("@LastName", lastName);
				cmd.Parameters.AddWithValue("@Phone", phone);
				cmd.Parameters.AddWithValue("@Location", location);
				// The WHERE clause must be appended after every optional SET column, or those
				// columns would land after it.
				cmd.CommandText += " WHERE UserID=" + userID;

				cmd.Connection.Open();
				cmd.ExecuteNonQuery();
				cmd.Connection.Close();
			}
		}

		public static void UpdatePassword(int userID, string newPassword)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				// CryptoUtils.MD5Hash is the same transform AddNewUser applies, so passwords
				// stored by either method are kept in one form.
				conn.Execute("UPDATE crmUsers SET Password=@Password WHERE UserID=@UserID", new
				{
					Password = CryptoUtils.MD5Hash(newPassword),
					UserID = userID
				});
			}
		}

		/// <summary>
		/// Returns false when the user row is missing or another user in the same instance already
		/// has the email; otherwise it stores the email as given and returns true. An empty or
		/// whitespace email is not looked up and is always accepted.
		/// </summary>
		public static bool UpdateUserEmail(int userID, string newEmail)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				var instanceIds = conn.Query<int>("SELECT InstanceID FROM crmUsers WHERE UserID=" + userID);
				if (!instanceIds.Any())
					return false;
				var instanceId = instanceIds.First();
				var currentUserIdWithThisEmail = GetUserIDByEmail(newEmail, instanceId);
				// A match on the user's own ID is allowed, so resubmitting an unchanged email
				// succeeds.
				if (currentUserIdWithThisEmail != 0 && currentUserIdWithThisEmail != userID)
					return false;

				conn.Execute("UPDATE crmUsers SET Email=@Email WHERE UserID=@UserID", new
				{
					Email = newEmail,
					UserID = userID
				});
			}

			return true;
		}

		public static void SetIsAdministrator(int userID, bool isAdministrator)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				// Filters by user ID only, with no instance check.
				conn.Execute("UPDATE crmUsers SET IsAdministrator=@IsAdministrator WHERE UserID=" + userID,
					new
						{
							IsAdministrator = isAdministrator
						});
			}
		}

		public static IEnumerable<UserInfo> GetAdminUsers(int instanceId)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				// Dapper buffers rows by default, so the sequence is still enumerable after the
				// connection is disposed; the selected columns fill UserID and Email, and other
				// properties keep their defaults.
				return conn.Query<UserInfo>("SELECT UserID, Email, Phone FROM crmUsers WHERE IsAdministrator=1 AND InstanceID=@InstanceID",
								new { InstanceID = instanceId });
			}
		}

		/// <summary>
		/// Returns 0 when nothing matches; callers use that 0 as "username free" or "no user".
		/// </summary>
		public static int GetUserIDByUsername(string username, int instanceId)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				return conn.Query<int>("SELECT UserID FROM crmUsers WHERE UserName=@UserName AND InstanceID=@InstanceID",
								new { InstanceID = instanceId, UserName = username }).FirstOrDefault();
			}
		}

		public static int GetUserIDByEmail(string email, int instanceId)
		{
			// Whitespace-only input returns 0 without a query; a null email throws at Trim.
			if(email.Trim() == string.Empty)
				return 0;

			using (var conn = DBUtils.GetNewOpenConnection())
			{
				return conn.Query<int>("SELECT UserID FROM crmUsers WHERE email=@email AND InstanceID=@InstanceID",
								new { InstanceID = instanceId, email = email.ToLower() }).FirstOrDefault();
			}
		}

		public static string RemoveDomainFromUsername(string username)
		{
			// IndexOf gives -1 when there is no backslash, so the substring starts at 0 and the
			// whole name is kept. Example: "CORP\ann" becomes "ann".
			return username.Substring(username.IndexOf("\\") + 1);
		}

		public static string GetEmailByUserID(int userId)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
				return conn.Query<string>("SELECT Email FROM crmUsers WHERE UserID=@UserID", new { UserID = userId }).FirstOrDefault();
			}
		}

		/// <summary>
		/// Parameters are objects so raw database values can be passed, and DBNull converts to ""
		/// and counts as empty. A full name needs both first and last name non-empty. Example:
		/// ("CORP\ann", "Ann", "Lee", true) gives "ann - Ann Lee", and without the flag it gives
		/// "Ann Lee". With either name missing, the result is the username without its domain, and
		/// a null username throws.
		/// </summary>
		public static string GetUserFullName(object username, object firstName, object lastName,bool returnBothFullNameAndLogin=false)
		{
			string fullName = username.ToString();
			if (firstName != null && firstName.ToString() != "" && lastName != null && lastName.ToString() != "")
			{
				fullName = firstName + " " + lastName;

				if (returnBothFullNameAndLogin)
				{
					string fullNameWithLogin = RemoveDomainFromUsername(username.ToString());
					fullNameWithLogin += " - " + fullName;

					return fullNameWithLogin;
				}
			}
			else
			{
				fullName = RemoveDomainFromUsername(fullName);
			}
			return fullName;
		}

		public static string GetUserFullName(int userId, bool returnBothFullNameAndLogin=false)
		{
			using (var conn = DBUtils.GetNewOpenConnection())
			{
			    var user = conn.Query<UserInfo>("SELECT Username, FirstName, LastName FROM crmUsers WHERE UserID=@UserID",
							             new {UserID = userId}).First();
			    return GetUserFullName(user.Username, user.FirstName, user.LastName, returnBothFullNameAndLogin);
			}
		}

		public static string GetUserNameById(int userId)
		{
			using(var conn = DBUtils.GetNewOpenConnection())
			{
				// The UserName column fills Username because Dapper matches column names without
				// regard to case.
				var user = conn.Query<UserInfo>("SELECT UserName, FirstName, LastName FROM crmUsers WHERE UserID=@UserID",
							new { UserID = userId }).FirstOrDefault();
				if (user != null)
				{
					return GetUserFullName(user.Username, user.FirstName, user.LastName);
				}
				else
					return null;
			}
		}

		/// <summary>
		/// Thrown by UpdateUser when UpdateUserEmail refuses the new email.
		/// </summary>
		public class EmailAlreadyTakenException : Exception { }
	}

	/// <summary>
	/// Each query fills only the columns it selects; the other properties stay null or 0.
	/// </summary>
	public class UserInfo
	{
		public int UserID { get; set; }
		public string Username { get; set; }
		public string Email { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
	}

	public class UserGridColumnsSettings
	{
		/// <summary>
		/// Fixed at construction, and it is the only key SaveToDatabase writes under.
		/// </summary>
		private int _userId;

		#region columns in contact grid
		public bool ShowEmailColumn{get;set;}
		public bool ShowPhoneColumn{get;set;}
		public bool ShowFaxColumn{get;set;}
		public bool ShowAddressColumn{get;set;}
		public bool ShowCityColumn{get;set;}
		public bool ShowStateColumn{get;set;}
		public bool ShowCountryColumn{get;set;}
		public bool ShowLastNoteColumn { get; set; }
		public bool ShowAssigneeColumn { get; set; }
		public List<int> CustomFieldsToShowInContacts { get; private set; }
		public List<int> CustomFieldsToShowInCompanies { get; private set; }
		public List<int> CustomFieldsToShowInProjects { get; private set; }

		/// <summary>
		/// Counts only the nine fixed flags, not the custom field lists; the constructor defaults
		/// give 2.
		/// </summary>
		public int DefaultColumnCount
		{
			get
			{
				int count=0;
				if (ShowEmailColumn) count++;
				if (ShowPhoneColumn) count++;
				if (ShowFaxColumn) count++;
				if (ShowAddressColumn) count++;
				if (ShowCityColumn) count++;
				if (ShowStateColumn) count++;
				if (ShowCountryColumn) count++;
				if (ShowLastNoteColumn) count++;
				if (ShowAssigneeColumn) count++;
				return count;
			}
		}
		#endregion
		
		/// <summary>
		/// The defaults below apply when the user has no row yet; a row overrides every flag and
		/// the contact and company field lists.
		/// </summary>
		public UserGridColumnsSettings(int userId)
		{
			_userId = userId;
			//by default only two fields are shown
			ShowEmailColumn = false;
			ShowPhoneColumn = false;
			ShowFaxColumn = false;
			ShowAddressColumn = false;
			ShowCityColumn = false;
			ShowStateColumn = false;
			ShowCountryColumn = false;
			ShowLastNoteColumn = true;
			ShowAssigneeColumn = true;
			CustomFieldsToShowInContacts = new List<int>();
			CustomFieldsToShowInCompanies = new List<int>();
			CustomFieldsToShowInProjects = new List<int>();

			//get this user's settings
			using (SqlCommand cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{
				cmd.CommandText = "SELECT * FROM crmUserGridColumns WHERE UserID=@UserID";
				cmd.Parameters.AddWithValue("@UserID", userId);
				cmd.Connection.Open();
				SqlDataReader reader = cmd.ExecuteReader();
				// Only the first row is read, even if more exist.
				if (reader.Read())
				{
					ShowEmailColumn = (bool)reader["ShowEmailColumn"];
					ShowPhoneColumn = (bool)reader["ShowPhoneColumn"];
					ShowFaxColumn = (bool)reader["ShowFaxColumn"];
					ShowAddressColumn = (bool)reader["ShowAddressColumn"];
					ShowCityColumn = (bool)reader["ShowCityColumn"];
					ShowStateColumn = (bool)reader["ShowStateColumn"];
					ShowCountryColumn = (bool)reader["ShowCountryColumn"];
					ShowLastNoteColumn = (bool)reader["ShowLastNoteColumn"];
					ShowAssigneeColumn = (bool)reader["ShowAssigneeColumn"];

					// Example: "3;;7;x" yields [3, 7], because empty entries are dropped and
					// unparsable ones are skipped; a NULL column becomes "" and leaves the list
					// empty.
					foreach (string str in reader["CustomFieldsToShowInContacts"].ToString().Split(new [] {";"},StringSplitOptions.RemoveEmptyEntries)) {
						int id;
						if(int.TryParse(str, out id))
							CustomFieldsToShowInContacts.Add(id);
					}

					foreach (string str in reader["CustomFieldsToShowInCompanies"].ToString().Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries)) {
						int id;
						if (int.TryParse(str, out id))
							CustomFieldsToShowInCompanies.Add(id);
					}
				}
				reader.Close();
			
				cmd.Connection.Close();
			}
		}

		public void SaveToDatabase()
		{
			using (SqlCommand cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{
				cmd.Connection.Open();
				// Deleting before inserting keeps this method from leaving more than one row for
				// the user.
				cmd.CommandText = "DELETE FROM crmUserGridColumns WHERE UserID=@UserID";
				cmd.Parameters.AddWithValue("@UserID", _userId);
				cmd.ExecuteNonQuery();
			
				// The clear is needed because @UserID is added again below, and a second parameter
				// with the same name would make the command fail.
				cmd.Parameters.Clear();
				cmd.CommandText=@"INSERT INTO crmUserGridColumns
						(ShowEmailColumn, ShowPhoneColumn, ShowFaxColumn, ShowAddressColumn,
						ShowCityColumn, ShowStateColumn, ShowCountryColumn, ShowLastNoteColumn, ShowAssigneeColumn, UserID,
						CustomFieldsToShowInContacts, CustomFieldsToShowInCompanies)
					VALUES (@ShowEmailColumn, @ShowPhoneColumn, @ShowFaxColumn, @ShowAddressColumn,
						@ShowCityColumn, @ShowStateColumn, @ShowCountryColumn, @ShowLastNoteColumn, @ShowAssigneeColumn, @UserID,
						@CustomFieldsToShowInContacts, @CustomFieldsToShowInCompanies)";

				cmd.Parameters.AddWithValue("@UserID", _userId);
				cmd.Parameters.AddWithValue("@ShowEmailColumn", ShowEmailColumn);
				cmd.Parameters.AddWithValue("@ShowPhoneColumn", ShowPhoneColumn);
				cmd.Parameters.AddWithValue("@ShowFaxColumn", ShowFaxColumn);
				cmd.Parameters.AddWithValue("@ShowAddressColumn", ShowAddressColumn);
				cmd.Parameters.AddWithValue("@ShowCityColumn", ShowCityColumn);
				cmd.Parameters.AddWithValue("@ShowStateColumn", ShowStateColumn);
				cmd.Parameters.AddWithValue("@ShowCountryColumn", ShowCountryColumn);
				cmd.Parameters.AddWithValue("@ShowLastNoteColumn", ShowLastNoteColumn);
				cmd.Parameters.AddWithValue("@ShowAssigneeColumn", ShowAssigneeColumn);
			
				// Aggregate throws on an empty sequence, so an empty list is written as "", which
				// the constructor reads back as empty. Example: [3, 7] is written as "3;7".
				if (CustomFieldsToShowInContacts.Count == 0)
					cmd.Parameters.AddWithValue("@CustomFieldsToShowInContacts", "");
				else
				{
					var joined = CustomFieldsToShowInContacts.Select(x => x.ToString()).Aggregate((i, j) => i + ";" + j);

					cmd.Parameters.AddWithValue("@CustomFieldsToShowInContacts", joined);
				}


				if (CustomFieldsToShowInCompanies.Count == 0)
					cmd.Parameters.AddWithValue("@CustomFieldsToShowInCompanies", "");
				else
				{
					var joined = CustomFieldsToShowInCompanies.Select(x => x.ToString()).Aggregate((i, j) => i + ";" + j);

					cmd.Parameters.AddWithValue("@CustomFieldsToShowInCompanies", joined);
				}

				cmd.ExecuteNonQuery();
				cmd.Connection.Close();
			}
		}
	}
}

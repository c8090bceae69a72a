/*
 * Keeps application settings per instance in memory and writes them to the crmSettings table. Each
 * static property on Settings forwards to the InstanceSettings object for
 * Instance.CurrentInstanceID, looked up in a static dictionary under a lock on typeof(Settings).
 * The first use of InstanceSettings fills that dictionary from every crmSettings row. It then adds
 * an entry for each ID from Instance.GetInstanceIDs that had no row, inserting a row for it.
 * Setters change only the cached object, so a change is persisted only when UpdateSettings sends
 * the whole object back to the database as one UPDATE.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using NorviNix;
using System.Collections.Generic;

namespace ZendeBex.BusinessLayer
{
	/// <summary>
	/// Static facade over the cached per-instance settings; it keeps no state of its own beyond
	/// what InstanceSettings holds.
	/// </summary>
	public class Settings
	{
		#region properties
		/// <summary>
		/// Every get or set below repeats the locked lookup for the current instance. If that
		/// lookup yields null for an unknown instance ID, the member access throws a
		/// NullReferenceException.
		/// </summary>
		public static string FromAddress { get { return GetCurrentInstanceSettingsObject().FromAddress; } set { GetCurrentInstanceSettingsObject().FromAddress = value; } }
		public static string SMTPServer { get { return GetCurrentInstanceSettingsObject().SMTPServer; } set { GetCurrentInstanceSettingsObject().SMTPServer = value; } }
		public static bool SMTPAuth { get { return GetCurrentInstanceSettingsObject().SMTPAuth; } set { GetCurrentInstanceSettingsObject().SMTPAuth = value; } }
		public static int SMTPPort { get { return GetCurrentInstanceSettingsObject().SMTPPort; } set { GetCurrentInstanceSettingsObject().SMTPPort = value; } }
		public static string SMTPUser { get { return GetCurrentInstanceSettingsObject().SMTPUser; } set { GetCurrentInstanceSettingsObject().SMTPUser = value; } }
		public static string SMTPPassword { get { return GetCurrentInstanceSettingsObject().SMTPPassword; } set { GetCurrentInstanceSettingsObject().SMTPPassword = value; } }
		public static bool SMTPUseSSL { get { return GetCurrentInstanceSettingsObject().SMTPUseSSL; } set { GetCurrentInstanceSettingsObject().SMTPUseSSL = value; } }
		public static bool AllowUserRegistration { get { return GetCurrentInstanceSettingsObject().AllowUserRegistration; } set { GetCurrentInstanceSettingsObject().AllowUserRegistration = value; } }
		public static string Language { get { return GetCurrentInstanceSettingsObject().Language; } set { GetCurrentInstanceSettingsObject().Language = value; } }
		public static int MaxAttachSize { get { return GetCurrentInstanceSettingsObject().MaxAttachSize; } set { GetCurrentInstanceSettingsObject().MaxAttachSize = value; } }
		public static string HeaderBGColor { get { return GetCurrentInstanceSettingsObject().HeaderBGColor; } set { GetCurrentInstanceSettingsObject().HeaderBGColor = value; } }
		public static string MenuBarBGColor { get { return GetCurrentInstanceSettingsObject().MenuBarBGColor; } set { GetCurrentInstanceSettingsObject().MenuBarBGColor = value; } }
		public static string MenuBarTabColor { get { return GetCurrentInstanceSettingsObject().MenuBarTabColor; } set { GetCurrentInstanceSettingsObject().MenuBarTabColor = value; } }
		/// <summary>
		/// Null when the LogoImage column is NULL; SetLogoImage is the upload path that fills it
		/// from a posted file.
		/// </summary>
		public static byte[] LogoImage { get { return GetCurrentInstanceSettingsObject().LogoImage; } set { GetCurrentInstanceSettingsObject().LogoImage = value; } }
		public static bool UseDefaultSmtp { get { return GetCurrentInstanceSettingsObject().UseDefaultSmtp; } set { GetCurrentInstanceSettingsObject().UseDefaultSmtp = value; } }
		public static int ServerTimeOffset { get { return GetCurrentInstanceSettingsObject().ServerTimeOffset; } set { GetCurrentInstanceSettingsObject().ServerTimeOffset = value; } }
		public static bool MailCheckerEnabled { get { return GetCurrentInstanceSettingsObject().MailCheckerEnabled; } set { GetCurrentInstanceSettingsObject().MailCheckerEnabled = value; } }
		public static int MailCheckerInterval { get { return GetCurrentInstanceSettingsObject().MailCheckerInterval; } set { GetCurrentInstanceSettingsObject().MailCheckerInterval = value; } }
		public static string MailCheckerPOPServer { get { return GetCurrentInstanceSettingsObject().MailCheckerPOPServer; } set { GetCurrentInstanceSettingsObject().MailCheckerPOPServer = value; } }
		public static int MailCheckerPOPPort { get { return GetCurrentInstanceSettingsObject().MailCheckerPOPPort; } set { GetCurrentInstanceSettingsObject().MailCheckerPOPPort = value; } }
		public static string MailCheckerPOPLogin { get { return GetCurrentInstanceSettingsObject().MailCheckerPOPLogin; } set { GetCurrentInstanceSettingsObject().MailCheckerPOPLogin = value; } }
		public static string MailCheckerPOPPassword { get { return GetCurrentInstanceSettingsObject().MailCheckerPOPPassword; } set { GetCurrentInstanceSettingsObject().MailCheckerPOPPassword = value; } }
		public static bool MailCheckerUseSSL { get { return GetCurrentInstanceSettingsObject().MailCheckerUseSSL; } set { GetCurrentInstanceSettingsObject().MailCheckerUseSSL = value; } }
		public static bool MailCheckerAllowUnregisteredContacts { get { return GetCurrentInstanceSettingsObject().MailCheckerAllowUnregisteredContacts; } set { GetCurrentInstanceSettingsObject().MailCheckerAllowUnregisteredContacts = value; } }
		public static bool ShowTagListAsMenu { get { return GetCurrentInstanceSettingsObject().ShowTagListAsMenu; } set { GetCurrentInstanceSettingsObject().ShowTagListAsMenu = value; } }
		public static string AutoLoginSharedSecret { get { return GetCurrentInstanceSettingsObject().AutoLoginSharedSecret; } set { GetCurrentInstanceSettingsObject().AutoLoginSharedSecret = value; } }
		public static string Title { get { return GetCurrentInstanceSettingsObject().Title; } set { GetCurrentInstanceSettingsObject().Title = value; } }
		public static bool MailCheckerIsImap { get { return GetCurrentInstanceSettingsObject().MailCheckerIsImap; } set { GetCurrentInstanceSettingsObject().MailCheckerIsImap = value; } }
		public static string ReplyToAddress { get { return GetCurrentInstanceSettingsObject().ReplyToAddress; } set { GetCurrentInstanceSettingsObject().ReplyToAddress = value; } }
		public static string HDRootUrl { get { return GetCurrentInstanceSettingsObject().HDRootUrl; } set { GetCurrentInstanceSettingsObject().HDRootUrl = value; } }
		public static string HDSharedKey { get { return GetCurrentInstanceSettingsObject().HDSharedKey; } set { GetCurrentInstanceSettingsObject().HDSharedKey = value; } }
		public static bool ShowEntitiesToSubscribersOnly { get { return GetCurrentInstanceSettingsObject().ShowEntitiesToSubscribersOnly; } set { GetCurrentInstanceSettingsObject().ShowEntitiesToSubscribersOnly = value; } }
		#endregion

		#region internal methods
		/// <summary>
		/// Persists the whole in-memory settings object for the current instance; values assigned
		/// through the properties above stay unsaved until this runs.
		/// </summary>
		internal static void UpdateSettings()
		{
			GetCurrentInstanceSettingsObject().UpdateSettings();
		}
		#endregion

		#region public methods
		/// <summary>
		/// Returns the cached object itself, so changes made through it are seen by every later
		/// caller for that instance. Returns null when the ID is still unknown after the
		/// missing-instance refresh.
		/// </summary>
		public static InstanceSettings GetParticularInstanceSettingsObject(int instanceId)
		{
			return InstanceSettings.GetInstanceSettingsObject(instanceId);
		}

		/// <summary>
		/// Resolves the instance of the current context; every static property routes through here.
		/// </summary>
		private static InstanceSettings GetCurrentInstanceSettingsObject()
		{
			return GetParticularInstanceSettingsObject(Instance.CurrentInstanceID);
		}

		/// <summary>
		/// Accepts the file only when it is non-null, has a non-blank name and that name ends with
		/// "png" after lowercasing. Any other upload is ignored without an error. Only the
		/// in-memory LogoImage changes, so UpdateSettings must follow for the image to be stored.
		/// </summary>
		public static void SetLogoImage(System.Web.HttpPostedFile postedFile)
		{
			if (postedFile != null && postedFile.FileName.Trim() != "" && postedFile.FileName.ToLower().EndsWith("png"))
			{
				int fileLen;
				fileLen = postedFile.ContentLength;
				// The buffer is sized from ContentLength, and one Read call is made into it.
				byte[] input = new byte[fileLen];
				postedFile.InputStream.Read(input, 0, fileLen);
				LogoImage = input;
			}
		}
		#endregion


		/// <summary>
		/// Holds one instance's settings row. Objects are only built by the two private
		/// constructors, from a database row, so each one matches a crmSettings row at creation
		/// time.
		/// </summary>
		public class InstanceSettings
		{
			#region Static members

			/// <summary>
			/// Maps InstanceID to its settings object. All threads share it, and lookups and
			/// additions after startup take the typeof(Settings) lock.
			/// </summary>
			private static Dictionary<int, InstanceSettings> _instanceSettingsList;

			#endregion

			#region static ctor
			/// <summary>
			/// Runs once, before the first use of InstanceSettings. A database failure here
			/// surfaces as a TypeInitializationException, and the type stays unusable for the rest
			/// of the process.
			/// </summary>
			static InstanceSettings()
			{
				InitInstancesCollection();
			}
			#endregion

			public int InstanceID { get; set; }

			#region static methods
			/// <summary>
			/// Loads every crmSettings row into the dictionary, then creates entries for known
			/// instances that have no row. Dictionary.Add throws if the table holds two rows with
			/// the same InstanceID.
			/// </summary>
			private static void InitInstancesCollection()
			{
				_instanceSettingsList = new Dictionary<int, InstanceSettings>();

				_instanceSettingsList =	new Dictionary<int, InstanceSettings>();
				using (SqlConnection conn = DBUtils.GetNewConnection())
				{
					conn.Open();
					// Each row read here is handed to the reader constructor while the reader sits
					// on that row.
					SqlDataReader dr = DBUtils.ExecuteReader(conn, "SELECT * FROM crmSettings");
					while (dr.Read())
					{
						int idInstance = (int)dr["InstanceID"];
						var inst = new InstanceSettings(dr);
						_instanceSettingsList.Add(idInstance, inst);
					}
					conn.Close();
				}

				// Runs after all existing rows are cached, so only IDs with no row reach the
				// inserting constructor.
				InitMissingInstances();
			}

			/// <summary>
			/// For each ID from Instance.GetInstanceIDs that is not cached yet, the int constructor
			/// finds the row or inserts one. The lock is taken per ID. When this is called from
			/// GetInstanceSettingsObject the same thread already holds the lock, and the Monitor
			/// allows re-entry.
			/// </summary>
			private static void InitMissingInstances()
			{
				foreach (int id in Instance.GetInstanceIDs())
					lock (typeof(Settings))
					{
						if (!_instanceSettingsList.ContainsKey(id))
							_instanceSettingsList.Add(id, new InstanceSettings(id));
					}
			}

			/// <summary>
			/// A cache miss triggers a refresh of missing instances before giving up. Example: a
			/// request for ID 7 with only 3 cached, where GetInstanceIDs returns {3, 7}. The
			/// refresh adds 7 and its object is returned. If GetInstanceIDs returned only {3}, the
			/// result would be null.
			/// </summary>
			public static InstanceSettings GetInstanceSettingsObject(int instanceId)
			{
				lock (typeof(Settings))
				{
					if (!_instanceSettingsList.ContainsKey(instanceId))
						InitMissingInstances();  // instance does not exists yet

					if (_instanceSettingsList.ContainsKey(instanceId))
						return _instanceSettingsList[instanceId];
					else
						return null; 
				}
			}
			#endregion

			#region ctor
			/// <summary>
			/// Ensures a crmSettings row exists for the ID and loads it. A new row gets only
			/// InstanceID and a generated AutoLoginSharedSecret, and every other column holds
			/// whatever the table supplies.
			/// </summary>
			private InstanceSettings(int instanceId)	//create settings for a new instance
			{
				InstanceID = instanceId;
				using (SqlConnection conn = DBUtils.GetNewConnection())
				{
					SqlCommand cmd = new SqlCommand();
					cmd.Connection = conn;
					conn.Open();
					cmd.CommandText = "SELECT * FROM crmSettings WHERE InstanceID=@instanceID";
					cmd.Parameters.AddWithValue("@InstanceID", InstanceID);
					SqlDataReader dr = cmd.ExecuteReader();
					// No row for this instance means it is new, so the first reader is closed
					// before the same command is reused for the insert.
					if (!dr.HasRows)
					{
						dr.Close();
						// The @InstanceID parameter added for the select is still on the command
						// and is reused by this insert and the re-select below.
						cmd.CommandText = "INSERT INTO crmSettings (InstanceID, AutoLoginSharedSecret) VALUES(@InstanceID, @secret)";
						cmd.Parameters.AddWithValue("@secret", CryptoUtils.GenerateRandomCode(14));
						cmd.ExecuteNonQuery();
						// The row is read back instead of built in memory, so
						// InitProperteisFromDataReader sees every column of the stored row.
						cmd.CommandText = "SELECT * FROM crmSettings WHERE InstanceID=@InstanceID";
						dr = cmd.ExecuteReader();
					}
					// Positions the reader on the single row, whether it was found or just
					// inserted.
					dr.Read();
					InitProperteisFromDataReader(dr);
					dr.Close();
					conn.Close();
				}
			}

			/// <summary>
			/// The reader must already be positioned on a row; this constructor neither calls Read
			/// nor closes the reader.
			/// </summary>
			private InstanceSettings(SqlDataReader dr) //load settings from datasource
			{
				InstanceID = (int)dr["InstanceID"];
				InitProperteisFromDataReader(dr);
			}
			#endregion

			public string FromAddress { get; set; }
			public string SMTPServer { get; set; }
			public bool SMTPAuth { get; set; }
			public int SMTPPort { get; set; }
			public string SMTPUser { get; set; }
			public string SMTPPassword { get; set; }
			public bool SMTPUseSSL { get; set; }
			public bool AllowUserRegistration { get; set; }
			public string Language { get; set; }
			public int MaxAttachSize { get; set; }
			public bool UseDefaultSmtp { get; set; }
			public string HeaderBGColor { get; set; }
			public string MenuBarBGColor { get; set; }
			public byte[] LogoImage { get; set; }
			public int ServerTimeOffset { get; set; }
			public string MenuBarTabColor { get; set; }

			public bool MailCheckerEnabled { get; set; }
			public int MailCheckerInterval { get; set; }
			public string MailCheckerPOPServer { get; set; }
			public int MailCheckerPOPPort { get; set; }
			public string MailCheckerPOPLogin { get; set; }
			public string MailCheckerPOPPassword { get; set; }
			public bool MailCheckerUseSSL { get; set; }
			public bool ShowTagListAsMenu { get; set; }
			public string AutoLoginSharedSecret { get; set; }
			public string Title { get; set; }
			public bool MailCheckerIsImap { get; set; }
			public string ReplyToAddress { get; set; }
			public string HDRootUrl { get; set; }
			public string HDSharedKey { get; set; }
			public bool ShowEntitiesToSubscribersOnly { get; set; }
			public bool MailCheckerAllowUnregisteredContacts { get; set; }

			/// <summary>
			/// String columns go through ToString, so a NULL becomes an empty string. Columns cast
			/// to bool or int must not be NULL, or the cast from DBNull throws
			/// InvalidCastException.
			/// </summary>
			private void InitProperteisFromDataReader(SqlDataReader dr)
			{
				FromAddress = dr["FromAddress"].ToString();
				SMTPServer = dr["SMTPServer"].ToString();
				SMTPAuth = (bool)dr["SMTPAuthRequired"];
				SMTPUser = dr["SMTPUserName"].ToString();
				SMTPPassword = dr["SMTPPassword"].ToString();
				SMTPPort = (int)dr["SMTPPort"];
				SMTPUseSSL = (bool)dr["SMTPUseSSL"];
				AllowUserRegistration = (bool)dr["AllowUserRegistration"];
				Language = dr["Lang"].ToString();
				MaxAttachSize = (int)dr["MaxAttachSize"];
				// Keeps a NULL image as null rather than attempting a cast from DBNull.
				LogoImage = dr["LogoImage"] is DBNull ? null : (byte[])dr["LogoImage"];
				HeaderBGColor = dr["HeaderBGColor"].ToString();
				// An empty or NULL color column falls back to a fixed default. The same pattern
				// applies to MenuBarBGColor and MenuBarTabColor below.
				if (String.IsNullOrEmpty(HeaderBGColor))
					HeaderBGColor = "000000";
				MenuBarBGColor = dr["MenuBarBGColor"].ToString();
				if (String.IsNullOrEmpty(MenuBarBGColor))
					MenuBarBGColor = "FF7700";
				UseDefaultSmtp = (bool)dr["UseDefaultSmtp"];
				ServerTimeOffset = (int)dr["ServerTimeOffset"];
				MenuBarTabColor = dr["MenuBarTabColor"].ToString();
				if (String.IsNullOrEmpty(MenuBarTabColor))
					MenuBarTabColor = "D5783A";
				MailCheckerEnabled = (bool)dr["MailCheckerEnabled"];
				MailCheckerInterval = (int)dr["MailCheckerInterval"];
				// A stored interval of 0 is read as 600. This substitute reaches the database only
				// if UpdateSettings later writes this object back.
				if (MailCheckerInterval == 0) MailCheckerInterval = 600;
				MailCheckerPOPServer = dr["MailCheckerPOPServer"].ToString();
				MailCheckerPOPPort = (int)dr["MailCheckerPOPPort"];
				MailCheckerPOPLogin = dr["MailCheckerPOPLogin"].ToString();
				MailCheckerPOPPassword = dr["MailCheckerPOPPassword"].ToString();
				MailCheckerUseSSL = (bool)dr["MailCheckerUseSSL"];
				ShowTagListAsMenu = (bool)dr["ShowTagListAsMenu"];
				AutoLoginSharedSecret = dr["AutoLoginSharedSecret"].ToString();
				MailCheckerIsImap = (bool)dr["MailCheckerIsImap"];
				ReplyToAddress = dr["ReplyToAddress"].ToString();
				Title = dr["Title"].ToString();
				HDRootUrl = dr["HDRootUrl"].ToString();
				HDSharedKey = dr["HDSharedKey"].ToString();
				ShowEntitiesToSubscribersOnly = (bool) dr["ShowEntitiesToSubscribersOnly"];
				MailCheckerAllowUnregisteredContacts = (bool) dr["MailCheckerAllowUnregisteredContacts"];
			}

			/// <summary>
			/// Clears the cached menu background image for this instance, then overwrites every
			/// column of this instance's row with the in-memory values. If the row is gone, the
			/// UPDATE matches nothing and no row is created.
			/// </summary>
			public void UpdateSettings()
			{
				try
				{
					// The key is "MenuBgImage" followed by the instance ID, e.g. "MenuBgImage3".
					// Any exception here, such as when HttpContext.Current is null outside a
					// request, is swallowed so the database write still happens.
					System.Web.HttpContext.Current.Application["MenuBgImage" + InstanceID] = null;	// forces image redraw
				}
				catch { }
				// The connection string comes from DBUtils._connStr directly, not from
				// DBUtils.GetNewConnection.
				using (SqlConnection conn = new SqlConnection(DBUtils._connStr))
				{
					SqlCommand cmd = new SqlCommand();
					cmd.Connection = conn;
					conn.Open();
					cmd.CommandText = @"UPDATE crmSettings SET
						FromAddress=@FromAddress,
						SMTPServer=@SMTPServer,
						SMTPAuthRequired=@SMTPAuthRequired,
						SMTPUserName=@SMTPUserName, 
						SMTPPassword=@SMTPPassword,
						SMTPPort=@SMTPPort,
						SMTPUseSSL=@SMTPUseSSL,
						AllowUserRegistration=@AllowUserRegistration,
						Lang=@Lang,
						MaxAttachSize=@MaxAttachSize,
						HeaderBGColor=@HeaderBGColor,
						MenuBarBGColor=@MenuBarBGColor,
						UseDefaultSmtp=@UseDefaultSmtp,
						LogoImage=@LogoImage,
						ServerTimeOffset=@ServerTimeOffset,
						MenuBarTabColor=@MenuBarTabColor,
						MailCheckerEnabled=@MailCheckerEnabled,
						MailCheckerInterval=@MailCheckerInterval,
						MailCheckerPOPServer=@MailCheckerPOPServer,
						MailCheckerPOPPort=@MailCheckerPOPPort,
						MailCheckerPOPLogin=@MailCheckerPOPLogin,
						MailCheckerPOPPassword=@MailCheckerPOPPassword,
						MailCheckerUseSSL=@MailCheckerUseSSL,
						ShowTagListAsMenu=@ShowTagListAsMenu,
						AutoLoginSharedSecret=@AutoLoginSharedSecret,
						Title = @Title,
						MailCheckerIsImap=@MailCheckerIsImap,
						ReplyToAddress=@ReplyToAddress,
						HDRootUrl = @HDRootUrl,
						HDSharedKey = @HDSharedKey,
						ShowEntitiesToSubscribersOnly = @ShowEntitiesToSubscribersOnly,
						MailCheckerAllowUnregisteredContacts = @MailCheckerAllowUnregisteredContacts
						WHERE InstanceID=@InstanceID";
					// Every named placeholder in the UPDATE text must have a matching parameter
					// added below before the command executes.
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@InstanceID", InstanceID);
					cmd.Parameters.AddWithValue("@AllowUserRegistration", AllowUserRegistration);
					cmd.Parameters.AddWithValue("@Lang", Language);
					cmd.Parameters.AddWithValue("@MaxAttachSize", MaxAttachSize);
					// These string fields go through DBUtils.NullToDBNull; several later string
					// fields are passed as they stand.
					cmd.Parameters.AddWithValue("@FromAddress", DBUtils.NullToDBNull(FromAddress));
					cmd.Parameters.AddWithValue("@SMTPServer", DBUtils.NullToDBNull(SMTPServer));
					cmd.Parameters.AddWithValue("@SMTPAuthRequired", SMTPAuth);
					cmd.Parameters.AddWithValue("@SMTPUserName", DBUtils.NullToDBNull(SMTPUser));
					cmd.Parameters.AddWithValue("@SMTPPassword", DBUtils.NullToDBNull(SMTPPassword));
					cmd.Parameters.AddWithValue("@SMTPPort", SMTPPort);
					cmd.Parameters.AddWithValue("@SMTPUseSSL", SMTPUseSSL);
					cmd.Parameters.AddWithValue("@HeaderBGColor", DBUtils.NullToDBNull(HeaderBGColor));
					cmd.Parameters.AddWithValue("@MenuBarBGColor", DBUtils.NullToDBNull(MenuBarBGColor));
					cmd.Parameters.AddWithValue("@MenuBarTabColor", DBUtils.NullToDBNull(MenuBarTabColor));
					cmd.Parameters.AddWithValue("@UseDefaultSmtp", UseDefaultSmtp);

					cmd.Parameters.AddWithValue("@ServerTimeOffset", ServerTimeOffset);

					cmd.Parameters.AddWithValue("@MailCheckerEnabled", MailCheckerEnabled);
					cmd.Parameters.AddWithValue("@MailCheckerInterval", MailCheckerInterval);
					cmd.Parameters.AddWithValue("@MailCheckerPOPServer", MailCheckerPOPServer);
					cmd.Parameters.AddWithValue("@MailCheckerPOPPort", MailCheckerPOPPort);
					cmd.Parameters.AddWithValue("@MailCheckerPOPLogin", MailCheckerPOPLogin);
					cmd.Parameters.AddWithValue("@MailCheckerPOPPassword", MailCheckerPOPPassword);
					cmd.Parameters.AddWithValue("@MailCheckerUseSSL", MailCheckerUseSSL);
					cmd.Parameters.AddWithValue("@ShowTagListAsMenu", ShowTagListAsMenu);
					cmd.Parameters.AddWithValue("@AutoLoginSharedSecret", AutoLoginSharedSecret);
					cmd.Parameters.AddWithValue("@MailCheckerIsImap", MailCheckerIsImap);
					cmd.Parameters.AddWithValue("@ReplyToAddress", ReplyToAddress);

					cmd.Parameters.AddWithValue("@Title", Title);

					cmd.Parameters.AddWithValue("@HDRootUrl", HDRootUrl);
					cmd.Parameters.AddWithValue("@HDSharedKey", HDSharedKey);

					cmd.Parameters.AddWithValue("@ShowEntitiesToSubscribersOnly", ShowEntitiesToSubscribersOnly);

					cmd.Parameters.AddWithValue("@MailCheckerAllowUnregisteredContacts", MailCheckerAllowUnregisteredContacts);	

					// The type is declared explicitly as VarBinary with size -1, the SqlClient
					// marker for varbinary(max). This keeps the parameter binary-typed even when
					// the value is DBNull, which AddWithValue could not infer.
					SqlParameter par = new SqlParameter("@LogoImage", System.Data.SqlDbType.VarBinary, -1);
					par.Value = DBUtils.NullToDBNull(LogoImage);
					cmd.Parameters.Add(par);

					// A single statement writes all columns at once, so a failure leaves the
					// stored row unchanged while the in-memory object keeps the new values.
					cmd.ExecuteNonQuery();
					conn.Close();
				}
			}
		}
	}
}

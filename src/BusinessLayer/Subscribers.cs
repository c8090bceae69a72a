/*
 * Manages user subscriptions to companies, contacts and projects. Each kind is stored in its own
 * table of UserID plus an entity ID column. Every method maps EntityType to that table and column
 * with the same switch, formats the two names into its SQL, and passes the user and entity IDs as
 * parameters. EntityType.None returns early with no effect, false, or an empty result.
 * GetSubscriberEmails uses the caller's command with the open-if-closed pattern, and the other
 * methods open and close their own.
 */
using NorviNix;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ZendeBex.BusinessLayer;

namespace ZendeBex.BusinessLayer
{
    public static class Subscribers
    {
        /// <summary>
        /// Subscribes a user to an entity. A zero user or entity ID, or EntityType.None, returns
        /// before any database work.
        /// </summary>
        public static void AddSubscriber(int entityId, EntityType entityType, int userId)
        {
            if (userId == 0 || entityId == 0) return;

            if (entityType == EntityType.None)
                return;

            var cmd = DBUtils.GetNewCommandObject();
            cmd.Connection.Open();

            string tableName = "";
            string columnName = "";

            switch(entityType)
            {
                case EntityType.Company:
                    tableName = "crmCompanySubscribers"; columnName = "CompanyID";
                    break;
                case EntityType.Contact:
                    tableName = "crmContactSubscribers"; columnName = "ContactID";
                    break;
                case EntityType.Project:
                    tableName = "crmProjectSubscribers"; columnName = "ProjectID";
                    break;
            }

            // The IF NOT EXISTS guard keeps one row per user and entity, so subscribing twice is
            // harmless.
            cmd.CommandText = string.Format(@"if not exists (SELECT UserID FROM {0} WHERE UserID=@UserID and {1}=@ID) 
                INSERT INTO {0} (UserID, {1}) VALUES (@UserID, @ID)", tableName, columnName);

            cmd.Parameters.AddWithValue("@UserID", userId);
            cmd.Parameters.AddWithValue("@ID", entityId);
            cmd.ExecuteNonQuery();

            cmd.Parameters.Clear();
            cmd.Connection.Close();
        }

        /// <summary>
        /// Unsubscribes a user by deleting the matching row. When no row matches, nothing changes.
        /// </summary>
        public static void DeleteSubscriber(int entityId, EntityType entityType, int userId)
        {
            if (userId == 0 || entityId == 0) return;

            if (entityType == EntityType.None)
                return;

            var cmd = DBUtils.GetNewCommandObject();
            cmd.Connection.Open();

            string tableName = "";
            string columnName = "";

            switch (entityType)
            {
                case EntityType.Company:
                    tableName = "crmCompanySubscribers"; columnName = "CompanyID";
                    break;
                case EntityType.Contact:
                    tableName = "crmContactSubscribers"; columnName = "ContactID";
                    break;
                case EntityType.Project:
                    tableName = "crmProjectSubscribers"; columnName = "ProjectID";
                    break;
            }

            cmd.CommandText = string.Format(@"DELETE FROM {0} WHERE UserID=@UserID and {1}=@ID", tableName, columnName);

            cmd.Parameters.AddWithValue("@UserID", userId);
            cmd.Parameters.AddWithValue("@ID", entityId);
            cmd.ExecuteNonQuery();

            cmd.Parameters.Clear();
            cmd.Connection.Close();
        }

        /// <summary>
        /// Returns true when a subscription row exists for the user and entity. Zero IDs or
        /// EntityType.None return false without querying.
        /// </summary>
        public static bool IsUserSubscriber(int entityId, EntityType entityType, int userId)
        {
            if (userId == 0 || entityId == 0) return false;

            if (entityType == EntityType.None)
                return false;

            var cmd = DBUtils.GetNewCommandObject();
            cmd.Connection.Open();

            string tableName = "";
            string columnName = "";

            switch (entityType)
            {
                case EntityType.Company:
                    tableName = "crmCompanySubscribers"; columnName = "CompanyID";
                    break;
                case EntityType.Contact:
                    tableName = "crmContactSubscribers"; columnName = "ContactID";
                    break;
                case EntityType.Project:
                    tableName = "crmProjectSubscribers"; columnName = "ProjectID";
                    break;
            }

            cmd.CommandText = string.Format(@"SELECT UserID FROM {0} WHERE UserID=@UserID and {1}=@ID", tableName, columnName);

            cmd.Parameters.AddWithValue("@UserID", userId);
            cmd.Parameters.AddWithValue("@ID", entityId);

            // ExecuteScalar gives null when no row matches, which becomes false here.
            var result = cmd.ExecuteScalar() != null;

            cmd.Parameters.Clear();
            cmd.Connection.Close();

            return result;
        }

		/// <summary>
		/// Returns the email addresses of an entity's subscribers, leaving out excludedUserId. It
		/// runs on the caller's command and opens the connection only if needed.
		/// </summary>
		public static List<string> GetSubscriberEmails(int entityId, EntityType entityType, SqlCommand cmd, int excludedUserId)
        {
			var result = new List<string>();

			if (entityType == EntityType.None)
				return result;

			var alreadyOpened = cmd.Connection.State == ConnectionState.Open;
			if (!alreadyOpened)
				cmd.Connection.Open();

            string tableName = "";
            string columnName = "";

            switch (entityType)
            {
                case EntityType.Company:
                    tableName = "crmCompanySubscribers"; columnName = "CompanyID";
                    break;
                case EntityType.Contact:
                    tableName = "crmContactSubscribers"; columnName = "ContactID";
                    break;
                case EntityType.Project:
                    tableName = "crmProjectSubscribers"; columnName = "ProjectID";
                    break;
            }

			cmd.CommandText = string.Format(@"SELECT crmUsers.email FROM {0}
                INNER JOIN crmUsers ON {0}.UserID = crmUsers.UserID
                WHERE {1}=@ID AND crmUsers.UserID<>@ExcludedUserID", tableName, columnName);

			cmd.Parameters.AddWithValue("@ID", entityId);
			cmd.Parameters.AddWithValue("@ExcludedUserID", excludedUserId);
			var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // A NULL email becomes an empty string through DBNull's ToString, so the length
                // check skips NULL as well as empty addresses.
                var mail = reader["email"].ToString();
                if(mail.Length > 0)
                    result.Add(mail);
            }

	        reader.Close();

	        cmd.Parameters.Clear();

			if (!alreadyOpened)
				cmd.Connection.Close();

			return result;
        }

        /// <summary>
        /// Returns ID, name and email of an entity's subscribers as a table, using its own command.
        /// </summary>
        public static DataTable GetSubscriberUsersDataTable(int entityId, EntityType entityType)
        {
            var result = new DataTable();

            if (entityType == EntityType.None)
                return result;

            var cmd = DBUtils.GetNewCommandObject();

            cmd.Connection.Open();

            string tableName = "";
            string columnName = "";

            switch (entityType)
            {
                case EntityType.Company:
                    tableName = "crmCompanySubscribers"; columnName = "CompanyID";
                    break;
                case EntityType.Contact:
                    tableName = "crmContactSubscribers"; columnName = "ContactID";
                    break;
                case EntityType.Project:
                    tableName = "crmProjectSubscribers"; columnName = "ProjectID";
                    break;
            }

            cmd.CommandText = string.Format(@"SELECT crmUsers.UserID, crmUsers.UserName, crmUsers.email FROM {0}
                INNER JOIN crmUsers ON {0}.UserID = crmUsers.UserID
                WHERE {1}=@ID AND crmUsers.UserID<>@ExcludedUserID", tableName, columnName);

            cmd.Parameters.AddWithValue("@ID", entityId);
            // Reuses the email query's exclusion with UserID 0. AddSubscriber never stores user 0,
            // so in practice every subscriber it added is returned.
            cmd.Parameters.AddWithValue("@ExcludedUserID", 0);
            var reader = cmd.ExecuteReader();
            result.Load(reader);
            reader.Close();

            cmd.Parameters.Clear();
            cmd.Connection.Close();

            return result;
        }

    }
}

/*
 * HTTP handler that returns a JSON array of up to 20 contacts of the current instance whose names
 * contain the q query value. It matches the first name, the last name, and both "first last" and
 * "last first". When subscriber-only visibility is on, non-admins see only the contacts assigned
 * to them or that they subscribe to. The handler implements the read-only session interface, so it
 * can read session state but not change it.
 */
namespace ZendeBex
{
	using System;
	using System.Web.UI;
	using ZendeBex;
	using System.Data.SqlClient;
	using System.Web;
	using NorviNix;

	public class ajaxsearchsimilarcontacts: IHttpHandler, System.Web.SessionState.IReadOnlySessionState
	{
		public void ProcessRequest(HttpContext context)
		{
			var request = context.Request;
            var response = context.Response;

            // A value of -1 marks the response as already expired, so browsers should not reuse a
            // cached search result.
            response.Expires = -1;

			String query = request.QueryString["q"];
			// A missing, empty or whitespace-only q ends with an empty body rather than "[]".
			if (String.IsNullOrEmpty(query))
				return;

			query = query.Trim();
			if (query.Length < 1)
				return;

            response.Write("[");
            var entryAdded = false;

			using (SqlCommand cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{
				cmd.Connection.Open();
				cmd.CommandText = "SELECT TOP 20 FirstName, LastName, ContactID FROM "+
					"crmContacts WHERE InstanceID=@InstanceID AND (FirstName LIKE @Name OR LastName LIKE @Name OR "+
					"FirstName + ' ' + LastName LIKE @Name OR "+
					"LastName + ' ' + FirstName LIKE @Name)";

				cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
				// The % wildcards make this a substring match: "ann" matches "Joanna".
				cmd.Parameters.AddWithValue("@Name", "%" + query + "%");

				if (ZendeBex.BusinessLayer.Settings.ShowEntitiesToSubscribersOnly && !ZendeBex.BusinessLayer.User.IsCurrentUserAdmin())
				{
					cmd.CommandText += " AND (crmContacts.AssignedToUserID=@CurrUserID OR crmContacts.ContactID IN (SELECT ContactID FROM crmContactSubscribers WHERE UserID=@CurrUserID)) ";
					cmd.Parameters.AddWithValue("@CurrUserID", ZendeBex.BusinessLayer.User.CurrentUserID);
				}

				var dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					// A comma is written before every entry except the first.
					if (!entryAdded)
						entryAdded = true;
					else
	                    response.Write(",");

					// Names are escaped for a JSON string; the id is also emitted as a string.
					response.Write(String.Format("{{\"FirstName\":\"{0}\",\"LastName\":\"{1}\", \"id\":\"{2}\"}}",
						HttpUtility.JavaScriptStringEncode(dr["FirstName"].ToString()), 
						HttpUtility.JavaScriptStringEncode(dr["LastName"].ToString()),  
						dr["ContactID"].ToString()));
				}
				dr.Close();
				cmd.Connection.Close();
			}

            response.Write("]");	
		}

		public Boolean IsReusable
		{
			get
			{
				// The handler keeps no per-request data in fields, so one instance can serve
				// several requests.
				return true;
			}
		}
	}
}

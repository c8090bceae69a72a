/*
 * Merges companies and contacts that match the term into one JSON array, with up to 20 of each.
 * Companies are queried first. The same command is then reused for contacts after its parameters
 * are cleared. The comma flag carries across both loops, so the combined array stays well formed.
 * Each element has a type of company or contact, and the subscriber-only filter applies to both
 * queries.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
	public class ajaxsearchautocomplete : System.Web.IHttpHandler, System.Web.SessionState.IReadOnlySessionState, System.Web.SessionState.IRequiresSessionState
	{
		public void ProcessRequest(HttpContext context)
		{
			HttpRequest Request = context.Request;
			HttpResponse Response = context.Response;

			Response.Expires = -1;
			
			var srchterm = Request.QueryString["term"];
			if (string.IsNullOrEmpty(srchterm))
				return;

			srchterm = srchterm.Trim();
			if (srchterm.Length < 1)
				return;//!

			using (var cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{
				cmd.Connection.Open();

				//search for companies
				cmd.CommandText = "SELECT TOP 20 Name, CompanyID FROM crmCompanies WHERE InstanceID=" +
				                  Instance.CurrentInstanceID + " AND Name LIKE @Name";
				// Wildcards on both sides make this a substring match, unlike the prefix match
				// used for projects and tags.
				cmd.Parameters.AddWithValue("@Name", "%" + srchterm + "%");

				if (Settings.ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
				{
					cmd.CommandText += " AND (crmCompanies.AssignedToUserID=@CurrUserID OR crmCompanies.CompanyID IN (SELECT CompanyID FROM crmCompanySubscribers WHERE UserID=@CurrUserID)) ";
					cmd.Parameters.AddWithValue("@CurrUserID", User.CurrentUserID);
				}

				Response.Write("[");

				var reader = cmd.ExecuteReader();
				var comma = false;
				while (reader.Read())
				{
					if (!comma)
						comma = true;
					else
						Response.Write(",");
					Response.Write(string.Format("{{\"id\":\"{0}\", \"value\":\"{1}\", \"type\":\"company\"}}", reader["CompanyID"], HttpUtility.JavaScriptStringEncode(reader["Name"].ToString())));
					
				}
				reader.Close();


				//another search for contacts
				
				cmd.Parameters.Clear();

				// The parameters were cleared first because otherwise @Name and @CurrUserID would
				// be added to the same command a second time. Matching full names in both orders
				// means 'Ann Lee' and 'Lee Ann' both match.
				cmd.CommandText = "SELECT TOP 20 FirstName, LastName, ContactID FROM crmContacts WHERE InstanceID=" +
				                  Instance.CurrentInstanceID + " AND (FirstName LIKE @Name OR LastName LIKE @Name OR FirstName + ' ' + LastName LIKE @Name OR LastName + ' ' + FirstName LIKE @Name)";
				cmd.Parameters.AddWithValue("@Name", "%" + srchterm + "%");

				if (Settings.ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
				{
					cmd.CommandText += " AND (crmContacts.AssignedToUserID=@CurrUserID OR crmContacts.ContactID IN (SELECT ContactID FROM crmContactSubscribers WHERE UserID=@CurrUserID)) ";
					cmd.Parameters.AddWithValue("@CurrUserID", User.CurrentUserID);
				}

				// The comma flag is not reset here, so the first contact gets a separator whenever
				// at least one company was written.
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					if (!comma)
						comma = true;
					else
						Response.Write(",\n");
					Response.Write(string.Format("{{\"id\":\"{0}\", \"value\":\"{1}\", \"type\":\"contact\"}}", reader["ContactID"], HttpUtility.JavaScriptStringEncode(reader["FirstName"] + " " + reader["LastName"])));
				}

				reader.Close();

				Response.Write("]");

				cmd.Connection.Close();
			}	
		}
			
		/// <summary>
		/// The instance can be reused because ProcessRequest keeps all its data in locals.
		/// </summary>
		public bool IsReusable
		{
			get { return true; }
		}
	}
}

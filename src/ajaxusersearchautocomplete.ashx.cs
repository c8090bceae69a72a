/*
 * Returns up to 20 enabled users of the current instance whose user name contains the term, sorted
 * by name, as a JSON array of value and userid. Unlike the other autocomplete handlers, this one
 * implements no session-state interface.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using ZendeBex.BusinessLayer;
using NorviNix;


namespace ZendeBex
{
	public class ajaxusersearchautocomplete : System.Web.IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
			HttpRequest Request = context.Request;
			HttpResponse Response = context.Response;

			Response.Expires = -1;

			var searchTerm = Request.QueryString["term"];
			if (string.IsNullOrEmpty(searchTerm))
				return;

			searchTerm = searchTerm.Trim();
			if (searchTerm.Length < 1)
				return;//!
			
			Response.Write("[");//!
			var hasData = false;

			using (var cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{
				cmd.Connection.Open();

			
				// Disabled=0 leaves out disabled accounts. The match runs on the stored UserName,
				// while the value shown to the client goes through User.RemoveDomainFromUsername.
				cmd.CommandText = @"SELECT TOP 20 crmUsers.UserName, crmUsers.UserID
					FROM crmUsers
					WHERE crmUsers.InstanceID=" + Instance.CurrentInstanceID + @"
					AND crmUsers.Disabled=0
					AND (crmUsers.UserName LIKE @UserName)
					ORDER BY crmUsers.UserName";

				// Substring match: wildcards on both sides of the term.
				cmd.Parameters.AddWithValue("@UserName", "%" + searchTerm + "%");

				var reader = cmd.ExecuteReader();

				while (reader.Read())
				{
					if (!hasData)
						hasData = true;
					else
						Response.Write(",");
					// The userid is written inside quotes, so the client receives it as a string,
					// not a number.
					Response.Write(string.Format("{{\"value\":\"{0}\", \"userid\":\"{1}\"}}", HttpUtility.JavaScriptStringEncode(User.RemoveDomainFromUsername(reader["UserName"].ToString())), reader["UserID"]));
				
				}

				reader.Close();

				cmd.Connection.Close();
			}
			
			Response.Write("]");//!
		}

		
			
		public bool IsReusable
		{
			get { return true; }
		}
	}
}

/*
 * Returns a JSON array of up to 20 projects whose name starts with the query-string term, each
 * with an id and a value. When subscriber-only visibility is on and the user is not an admin, only
 * projects assigned to that user or subscribed by them are returned.
 */
using System;
using System.Web;
using System.Web.SessionState;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
	public class ajaxprojectsautocomplete : System.Web.IHttpHandler, IReadOnlySessionState, IRequiresSessionState
	{
		public void ProcessRequest(HttpContext context)
		{
			HttpRequest Request = context.Request;
			HttpResponse Response = context.Response;

			// Marks the response as already expired so each term is fetched fresh.
			Response.Expires = -1;

			var srchterm = Request.QueryString["term"];
			// A missing, empty or whitespace-only term ends with an empty body, not an empty
			// array.
			if (string.IsNullOrEmpty(srchterm))
				return;

			srchterm = srchterm.Trim();
			if (srchterm.Length < 1)
				return;//!

			using (var cmd = DBUtils.GetNewCommandObject(null))
			using (cmd.Connection)
			{
				cmd.Connection.Open();

				cmd.CommandText =
					"SELECT TOP 20 Name, ProjectID FROM crmProjects WHERE InstanceID=" +
					Instance.CurrentInstanceID + " AND Name LIKE @Name";
				// Only a trailing % is added, so this is a prefix match: 'abc' matches 'abcd' but
				// not 'xabc'.
				cmd.Parameters.AddWithValue("@Name", srchterm + "%");

				if (Settings.ShowEntitiesToSubscribersOnly && !User.IsCurrentUserAdmin())
				{
					cmd.CommandText += " AND (crmProjects.AssignedToUserID=@CurrUserID OR crmProjects.ProjectID IN (SELECT ProjectID FROM crmProjectSubscribers WHERE UserID=@CurrUserID)) ";
					cmd.Parameters.AddWithValue("@CurrUserID", User.CurrentUserID);
				}

				Response.Write("[");

				var reader = cmd.ExecuteReader();
				// The first row writes no separator and each later row writes one first, so zero,
				// one or many rows all give a valid array.
				var comma = false;
				while (reader.Read())
				{
					if (!comma)
						comma = true;
					else
						Response.Write(",");
					Response.Write(string.Format("{{\"id\":\"{0}\", \"value\":\"{1}\"}}", reader["ProjectID"], HttpUtility.JavaScriptStringEncode(reader["Name"].ToString())));
					
				}

				reader.Close();

				Response.Write("]");

				cmd.Connection.Close();
			}
		}

		/// <summary>
		/// Returning false makes ASP.NET create a new handler instance for each request.
		/// </summary>
		public bool IsReusable
		{
			get { return false; }
		}
	}
}

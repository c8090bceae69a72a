/*
 * Writes up to 20 tag names that start with the term as a JSON array. The opening bracket is
 * written before the query and the closing one after it, so a term with no matching tags still
 * produces an empty array.
 */
using System;
using System.Web;
using System.Web.SessionState;
using NorviNix;

namespace ZendeBex
{
	public class ajaxtagsearchautocomplete : System.Web.IHttpHandler, IReadOnlySessionState, IRequiresSessionState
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
			var entryAdded = false;

			using (var cmd = DBUtils.GetNewCommandObject(null))
			{
				cmd.Connection.Open();

				cmd.CommandText = "SELECT TOP 20 Name FROM crmTags WHERE InstanceID=" +
				                  Instance.CurrentInstanceID + " AND Name LIKE @Name";
				// Prefix match: only a trailing wildcard is added.
				cmd.Parameters.AddWithValue("@Name", searchTerm + "%");

				var reader = cmd.ExecuteReader();
				

				while (reader.Read())
				{
					if (!entryAdded)
						entryAdded = true;
					else
						Response.Write(",");
					// Only the tag name and a fixed type string are written; no ID is included.
					Response.Write(string.Format("{{\"value\":\"{0}\", \"type\":\"contact\"}}", HttpUtility.JavaScriptStringEncode(reader["Name"].ToString())));
					
				}

				reader.Close();

				cmd.Connection.Close();
			}

			
			Response.Write("]");//!
			return;
		}
			
		public bool IsReusable
		{
			get
			{
				return true;
			}
		}
	}
}

/*
 * Serves small AJAX helpers chosen by the posted mode field. Only 'recent' is handled; it returns
 * an HTML fragment of links to the current user's recently viewed items. Any other mode, or a
 * missing one, writes nothing.
 */
using System;
using System.Text;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Web.SessionState;
using ZendeBex.BusinessLayer;
using NorviNix;

namespace ZendeBex
{
	public class ajaxutils : System.Web.IHttpHandler, IReadOnlySessionState, IRequiresSessionState
	{
		public void ProcessRequest(HttpContext context)
		{
			context.Response.Expires = -1;
			
			if(context.Request.Form["mode"] == "recent")
			{
				GetRecentlyViewedObjectsHtml(context);
			}
		}
			
		public bool IsReusable
		{
			get
			{
				return true;
			}
		}

		private void GetRecentlyViewedObjectsHtml(HttpContext context)
		{
			var userID = User.CurrentUserID;
			// A user ID of 0 returns an empty body rather than the 'none' placeholder.
			if(userID == 0) 
				return;//not logged in

			DataTable table;
			using(var cmd = DBUtils.GetNewCommandObject(null))
			{
				cmd.Connection.Open();

				table = VariousUtils.GetRecentlyViewedObjects(cmd, userID);

				cmd.Connection.Close();
			}

			var sb = new StringBuilder();
			foreach (DataRow row in table.Rows)
			{
				// The Type column picks the view page: 1 links to a contact, 0 to a company and 2
				// to a project.
				if (Convert.ToInt32(row["Type"]) == 1)
					sb.Append("<a href='ContactView.aspx?ContactID=");
				else if (Convert.ToInt32(row["Type"]) == 0)
					sb.Append("<a href='CompanyView.aspx?CompanyID=");
				else if (Convert.ToInt32(row["Type"]) == 2)
					sb.Append("<a href='ProjectView.aspx?ProjectID=");


				sb.Append(row["ID"]);
				sb.Append("'>");
				// The name is HTML-encoded before it is written; the ID is appended as it is.
				sb.Append(HttpUtility.HtmlEncode(row["Name"].ToString()));
				sb.Append("</a><br/>");
			}

			// An empty builder means there were no rows, so a grey placeholder is written instead.
			if (sb.Length > 0)
				context.Response.Write(sb.ToString());
			else
				context.Response.Write("<span class='grey'>none...</span>");
		}

	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Data.SqlClient;
using NorviNix;
using System.ComponentModel;
using System.Data;
using System.Net.Mail;

namespace ZendeBex.BusinessLayer
{
	public static class VariousUtils
	{
		private static Dictionary<int, string> _urlsCache;
		
		public static string GetAndCacheApplicationURL(HttpContext context){
			// The dictionary is shared by all requests, so every access holds this lock.
			lock (typeof(VariousUtils))
			{
				if (_urlsCache == null) _urlsCache = new Dictionary<int, string>();
				string str=context.Request.Url.ToString();//the full URL that was requested (i.e. http://..../file.aspx?hello=1)
				int i = str.LastIndexOf("/");
				if (i > 8)//the "http://" string is 7 chars
					str = str.Substring(0, i); //cut off filname and params
				int instanceId = Instance.CurrentInstanceID;
				// Every call overwrites the instance's entry with the URL of the current request.
				if(!_urlsCache.ContainsKey(instanceId))
					_urlsCache.Add(instanceId, str); //http://host/vDirname, and cache it
				else
					_urlsCache[instanceId] = str;
				return str;
			}
		}
		
		public static string GetApplicationURL(int instanceId){
			
			lock (typeof(VariousUtils))
			{
				if (_urlsCache == null) _urlsCache = new Dictionary<int, string>();
				if (_urlsCache.ContainsKey(instanceId)) { return _urlsCache[instanceId]; } //this method makes at least 1 SQL query so we this cache helps
				else
				{
					// Instance 0 gives "" and is never cached; others try the custom domain first,
					// then the instance name, and the result is cached for later calls.
					if (instanceId != 0)
					{
						var url = Instance.GetInstanceUrlByCustomDomain(Instance.GetInstanceCustomDomain(instanceId));
						if (string.IsNullOrEmpty(url))
							url = Instance.GetInstanceUrlByName(Instance.GetInstanceName(instanceId));
						_urlsCache.Add(instanceId, url);
						return url;
					} else return "";
				}
			}
		}
		
		public static string GetDescription(this Enum enumValue)
		{
			string result = null;
 
			// Uses Reflection to getthe field info for this value.
			// Try casting it to a DescriptionAttribute
			// Return the description or null; a combined or undefined value has no field and gives its ToString().
			var field = enumValue.GetType().GetField(enumValue.ToString());
			if (field == null) return enumValue.ToString();
			DescriptionAttribute[] attributes = ((DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false));
			if (attributes.Length > 0) result = attributes[0].Description;
			return result;
		}
		
		#region Date-time utils
		/// <summary>
		/// Gets current time - server time plus server time offset (configurable index.aspx?act=settime)
		/// </summary>
		/// <returns></returns>
		public static DateTime GetCurrTime()
		{
			return DateTime.Now.AddHours(Settings.ServerTimeOffset);
		}

		/// <summary>
		/// Gets current time - server time plus server time offset (configurable index.aspx?act=settime)
		/// </summary>
		/// <returns></returns>
		public static DateTime GetCurrTime(int instanceId)
		{
			return DateTime.Now.AddHours(Settings.GetParticularInstanceSettingsObject(instanceId).ServerTimeOffset);
		}
		#endregion

		public static DataTable GetRecentlyViewedObjects(SqlCommand cmd, int userId)
		{
			// The connection is left in the state it was found, so a caller's open connection
			// stays open.
			bool alreadyOpened = cmd.Connection.State == System.Data.ConnectionState.Open;
			if(!alreadyOpened) 
				cmd.Connection.Open();
			
			DataTable dt = new DataTable(); 
			
			// Parameters are cleared before and after so the shared command carries no stale
			// @UserID.
			cmd.Parameters.Clear();
			// Type is 0 for companies, 1 for contacts and 2 for projects; ORDER BY 3 sorts on
			// ViewDate, newest first. UNION drops rows that are exact duplicates.
			cmd.CommandText = @"SELECT crmCompanies.CompanyID as ID, crmCompanies.Name, crmCompanyViewHistory.ViewDate, 0 as Type
				FROM crmCompanies
				INNER JOIN crmCompanyViewHistory ON crmCompanyViewHistory.CompanyID=crmCompanies.CompanyID
				WHERE crmCompanyViewHistory.UserID=@UserID

				UNION

				SELECT crmContacts.ContactID as ID, crmContacts.FirstName + ' ' + crmContacts.LastName as Name, crmContactViewHistory.ViewDate, 1 as Type
				FROM crmContacts
				INNER JOIN crmContactViewHistory ON crmContactViewHistory.ContactID=crmContacts.ContactID
				WHERE crmContactViewHistory.UserID=@UserID

				UNION

				SELECT crmProjects.ProjectID as ID, crmProjects.Name, crmProjectViewHistory.ViewDate, 2 as Type
				FROM crmProjects
				INNER JOIN crmProjectViewHistory ON crmProjectViewHistory.ProjectID=crmProjects.ProjectID
				WHERE crmProjectViewHistory.UserID=@UserID

				ORDER BY 3 DESC";
			
			cmd.Parameters.AddWithValue("@UserID", userId);
			using (SqlDataReader reader = cmd.ExecuteReader())
			{
				dt.Load(reader);
				reader.Close();
			}
			cmd.Parameters.Clear();
			if(!alreadyOpened) 
				cmd.Connection.Close();
			return dt;
		}

		public static string GetPaginationString(int pageIndex, int totalPages, string navigationFormat)
		{
			StringBuilder sb = new StringBuilder();
			int NAV_PAGES_COUNT = 3; //number of pages to display "nearby" a selected page; other pages are hidden in "...."
			// pageIndex is zero-based and navigationFormat receives zero-based indexes, while link
			// text is one-based. With pageIndex 5 of 20 pages the output is "1..", linked 5, plain
			// 6, linked 7 and 8, " .." and linked 20.
			int pageNumber = pageIndex + 1;

			// "special" links
			int initialPage = 1;
			int finalPage = totalPages;

			// if too many pages
			if (pageNumber > NAV_PAGES_COUNT)
			{
				initialPage = pageIndex;
				sb.Append("<a href=\"" + string.Format(navigationFormat, 0) + "\">1..</a>");
			}
			// if too many pages
			if (totalPages > NAV_PAGES_COUNT)
			{
				// The window spans NAV_PAGES_COUNT + 1 pages from initialPage, and the loop caps
				// it at totalPages.
				finalPage = initialPage + NAV_PAGES_COUNT;
			}
			// generate links
			for (int i = initialPage; i <= finalPage && i <= (totalPages); i++)
			{
				if ((i - 1) != pageIndex)
				{
					sb.Append("<a href=\"");
					sb.Append(string.Format(navigationFormat, i - 1));
					sb.Append("\">");
				}
				sb.Append(" " + i.ToString());
				if ((i - 1) != pageIndex)
				{
					sb.Append("</a>");
				}
			}
			// if too many pages
			if (finalPage < totalPages && finalPage != totalPages)
			{
				if (finalPage < totalPages - 1)
					sb.Append(" ..");
				sb.Append("<a href=\"");
				sb.Append(string.Format(navigationFormat, totalPages - 1));
				sb.Append("\">");
				sb.Append(" " + totalPages.ToString());
				sb.Append("</a>");
			}

			return sb.ToString();
		}

		
		
		public static string GetSpanLogoHtml() {
			string bottomLink = "";
			
			if (Instance.CurrentInstanceID != 0 && User.IsCurrentUserAdmin())
			{
				string expireMsg = "";
				if (Instance.IsTrial())
				{
					int customerID = Instance.CurrentInstanceCustomerID;
					expireMsg += String.Format(" <span class='grey'>(trial version, <a href='http://www.vendor.example/hosted-crm/purchase/?CustomerID={0}' style='padding:0;' target='_blank'>upgrade</a>)</span>", customerID);
				}
				
				
				DateTime expires = Instance.GetCurrentInstanceExpirationDate();
				// The note shows from five days before expiry onward, including after it.
				if (expires.AddDays(-5) <= DateTime.Now)//don't show expire note when more than 5 days left
					expireMsg += String.Format(" <span class='grey2'>expires on {0}</span>", expires.ToShortDateString());

				bottomLink += expireMsg;
			}
			
			
			string buyLink = ", <a href='http://www.vendor.example/crm-software/purchase/' style='padding:0;color:red' target='_blank'>see full version pricing</a>";
			bottomLink += " <span style='color:red'>(trial" + buyLink + ")</span>";

			return bottomLink;
		}

	}
}

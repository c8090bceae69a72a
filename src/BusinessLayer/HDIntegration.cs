/*
 * Links CRM companies to the help desk configured by Settings.HDRootUrl and Settings.HDSharedKey.
 * When either setting is empty, lookups return null and company names render as plain encoded
 * text. GetHdCompanyIdByCrmCompanyId asks the help desk web service, found under the normalized
 * root URL, for the matching help desk company ID. FormatCompanyName turns that ID into a link
 * that opens in a new window.
 */
using System;
using System.Security.Principal;
using System.Web;
using ZendeBex.JitbitHelpDesk;
using NorviNix;

namespace ZendeBex.BusinessLayer 
{
	/// <summary>
	/// A set of methods which are used to link CRM companies to the help desk
	/// and to log users in there seamlesly without login-prompt
	/// </summary>
	public static class HDIntegration
	{
		/// <summary>
		/// Any failure of the web service call is swallowed, and the method returns null, the same
		/// as for an unconfigured help desk.
		/// </summary>
		public static int? GetHdCompanyIdByCrmCompanyId(int companyId)
		{
			if(string.IsNullOrEmpty(Settings.HDRootUrl) || string.IsNullOrEmpty(Settings.HDSharedKey))
				return null;
			int? result = null;
			try
			{
				WebService service = new WebService();
				service.Url = GetNormalizedHdUrl() + "webservice.asmx";
				result = service.GetHdIdFromCrmId(Settings.HDSharedKey, companyId);
			}catch{}
			return result;
		}

		public static string GetNormalizedHdUrl()
        {
        	// Adds a trailing slash only when it is missing, so page names can be appended
        	// directly.
        	return Settings.HDRootUrl + (Settings.HDRootUrl.EndsWith("/") ? "" : "/");
	    }

        public static string FormatCompanyName(string name, int? hdCompanyId)
        {
            //no hd-crm integration, return the name without a link
            if (!hdCompanyId.HasValue || hdCompanyId.Value == -1 || string.IsNullOrEmpty(Settings.HDRootUrl) || string.IsNullOrEmpty(Settings.HDSharedKey))
                return HttpUtility.HtmlEncode(name);

            string queryBeforeEncoding = string.Format("?FromCompanyID={0}", hdCompanyId);
            string linkUrl;
            // Without a request context, or under Windows authentication, the link points straight
            // at the company page. Otherwise it goes through AutoLogin.aspx, carrying the username
            // and an MD5 hash of the username, the literal "none" and the shared key.
            if (HttpContext.Current == null || HttpContext.Current.User is WindowsPrincipal)
                linkUrl = GetNormalizedHdUrl() + queryBeforeEncoding;
            else
            {
                var username = HttpContext.Current.User.Identity.Name;
                var userHash = CryptoUtils.MD5Hash(username + "none" + Settings.HDSharedKey);
                // Encoding the query keeps its "?" and "=" inside the ReturnUrl value instead of
                // splitting the outer query string.
                queryBeforeEncoding = HttpUtility.UrlEncode(queryBeforeEncoding);
                linkUrl = string.Format(GetNormalizedHdUrl() + "AutoLogin.aspx?ReturnUrl={0}&userHash={1}&email=none&username={2}",
                                                queryBeforeEncoding, userHash, HttpUtility.UrlEncode(username));
            }

            return string.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>", linkUrl, HttpUtility.HtmlEncode(name));
        }
	}
}

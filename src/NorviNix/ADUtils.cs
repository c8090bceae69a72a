using System;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text;

namespace NorviNix
{
	/// <summary>
	/// Reads a Windows user's account from Active Directory (the domain of the machine the
	/// application runs on), for users signed in with Windows authentication.
	/// </summary>
	public static class ADUtils
	{
		/// <summary>
		/// Looks the user up by account name ("DOMAIN\user", "user@domain" or "user"). Attributes
		/// the account lacks, or an account that is not found, give "" (and null for the GUID).
		/// Errors reaching the directory are thrown.
		/// </summary>
		/// <param name="location">the office (physicalDeliveryOfficeName)</param>
		/// <param name="sid">the account's security identifier, "S-1-5-..."</param>
		/// <param name="commonName">the cn attribute</param>
		/// <param name="objectGuid">the objectGUID bytes</param>
		public static void GetUserPropertiesFromAD(string username, out string email, out string firstName, out string lastName,
			out string phone, out string location, out string sid, out string commonName, out byte[] objectGuid)
		{
			email = firstName = lastName = phone = location = sid = commonName = "";
			objectGuid = null;

			string account = (username ?? "").Trim();
			int slash = account.LastIndexOf('\\');
			if (slash > -1)
				account = account.Substring(slash + 1);
			int at = account.IndexOf('@');
			if (at > -1)
				account = account.Substring(0, at);
			if (account == "")
				return;

			using (DirectorySearcher searcher = new DirectorySearcher())
			{
				searcher.Filter = "(&(objectCategory=person)(objectClass=user)(sAMAccountName=" + EscapeFilterValue(account) + "))";
				searcher.PropertiesToLoad.AddRange(new[] { "mail", "givenName", "sn", "telephoneNumber", "physicalDeliveryOfficeName", "objectSid", "cn", "objectGUID" });

				SearchResult result = searcher.FindOne();
				if (result == null)
					return;

				email = GetString(result, "mail");
				firstName = GetString(result, "givenName");
				lastName = GetString(result, "sn");
				phone = GetString(result, "telephoneNumber");
				location = GetString(result, "physicalDeliveryOfficeName");
				commonName = GetString(result, "cn");

				byte[] sidBytes = GetBytes(result, "objectSid");
				if (sidBytes != null)
					sid = new SecurityIdentifier(sidBytes, 0).Value;
				objectGuid = GetBytes(result, "objectGUID");
			}
		}

		private static string GetString(SearchResult result, string property)
		{
			ResultPropertyValueCollection values = result.Properties[property];
			if (values == null || values.Count == 0 || values[0] == null)
				return "";
			return values[0].ToString();
		}

		private static byte[] GetBytes(SearchResult result, string property)
		{
			ResultPropertyValueCollection values = result.Properties[property];
			if (values == null || values.Count == 0)
				return null;
			return values[0] as byte[];
		}

		// RFC 4515: \ * ( ) and NUL are written as \hh in a filter value
		private static string EscapeFilterValue(string value)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': sb.Append(@"\5c"); break;
					case '*': sb.Append(@"\2a"); break;
					case '(': sb.Append(@"\28"); break;
					case ')': sb.Append(@"\29"); break;
					case '\0': sb.Append(@"\00"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}
	}
}

/*
 * Looks up one Active Directory user by account name and returns selected attributes through out
 * parameters. When nothing is found, the outputs are empty strings and a null GUID.
 */
using System;
using System.DirectoryServices;
using System.Security.Principal;

namespace NorviNix
{
	public static class ADUtils
	{
		public static void GetUserPropertiesFromAD(string username, out string email, out string firstName, out string lastName,
			out string phone, out string location, out string sid, out string commonName, out byte[] objectGuid)
		{
			// Defaults are set first, so every early return leaves all outputs assigned.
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
				searcher.Filter = "(&(objectCategory=person)(objectClass=user)(sAMAccountName=" + account + "))";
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
			// Only the first value is used; a missing or null value gives an empty string.
			if (values == null || values.Count == 0 || values[0] == null)
				return "";
			return values[0].ToString();
		}

		private static byte[] GetBytes(SearchResult result, string property)
		{
			ResultPropertyValueCollection values = result.Properties[property];
			if (values == null || values.Count == 0)
				return null;
			// Returns null when the property is absent or its value is not held as bytes.
			return values[0] as byte[];
		}
	}
}

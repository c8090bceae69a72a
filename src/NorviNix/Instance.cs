/*
 * Works out which tenant instance a web request or incoming email belongs to, and reads or updates
 * that instance's row in crmInstances. The current instance comes from the request host: it is
 * matched first against CustomDomain, then as "<name>.<InstanceHost>". The result is cached in
 * HttpContext.Items for the rest of the request, and outside a request it is 0. Each query opens
 * its own connection through DBUtils and passes its values as name/value parameter pairs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Limilabs.Mail.Headers;

namespace NorviNix
{
	public static class Instance
	{
		private const string ItemsKey = "NorviNix.Instance.CurrentInstanceID";

		/// <summary>
		/// Matches address-like tokens: no whitespace, angle brackets, commas, semicolons, colons,
		/// quotes, parentheses or square brackets on either side of '@'. From "Name
		/// &lt;box@host&gt;, other@host2" it takes "box@host" and "other@host2".
		/// </summary>
		private static readonly Regex _addressRegex = new Regex(@"[^\s<>,;:""'()\[\]]+@[^\s<>,;:""'()\[\]]+", RegexOptions.Compiled);

		// Headers that carry the address a message was delivered to, original recipient first.
		private static readonly string[] _deliveryHeaders = { "X-Original-To", "X-Envelope-To", "Envelope-To" };

		#region current instance
		public static int CurrentInstanceID
		{
			get
			{
				HttpContext context = HttpContext.Current;
				if (context == null)
					return 0;

				// Items lasts for one request, so the host lookup (up to two queries) runs at most
				// once per request. A resolved 0 is cached too, since it is stored boxed and is
				// not null.
				object cached = context.Items[ItemsKey];
				if (cached != null)
					return (int)cached;

				int id = GetInstanceIdByHost(GetRequestHost(context));
				context.Items[ItemsKey] = id;
				return id;
			}
		}

		public static string CurrentInstanceName
		{
			get { return GetInstanceName(CurrentInstanceID); }
			set
			{
				// When CurrentInstanceID is 0, the update matches no row unless one has InstanceID
				// 0.
				ExecuteNonQuery("UPDATE crmInstances SET Name=@Name WHERE InstanceID=@InstanceID",
					"@Name", value, "@InstanceID", CurrentInstanceID);
			}
		}

		public static int CurrentInstanceCustomerID
		{
			get
			{
				object o = ExecuteScalar("SELECT CustomerID FROM crmInstances WHERE InstanceID=@InstanceID", "@InstanceID", CurrentInstanceID);
				// A missing row or a NULL column gives 0.
				return (o == null || o is DBNull) ? 0 : Convert.ToInt32(o);
			}
		}

		public static bool IsTrial()
		{
			object o = ExecuteScalar("SELECT IsTrial FROM crmInstances WHERE InstanceID=@InstanceID", "@InstanceID", CurrentInstanceID);
			return o != null && !(o is DBNull) && Convert.ToBoolean(o);
		}

		public static bool IsCurrentInstanceExpired()
		{
			return IsInstanceExpired(CurrentInstanceID);
		}

		public static DateTime GetCurrentInstanceExpirationDate()
		{
			DateTime? expires = GetExpirationDate(CurrentInstanceID);
			// Returns MinValue when the instance has no expiration date, a case that
			// IsInstanceExpired treats as expired.
			return expires ?? DateTime.MinValue;
		}
		#endregion

		#region any instance
		public static List<int> GetInstanceIDs()
		{
			List<int> ids = new List<int>();
			using (SqlConnection conn = DBUtils.GetNewOpenConnection())
			using (SqlCommand cmd = new SqlCommand())
			{
				cmd.Connection = conn;
				cmd.CommandText = "SELECT InstanceID FROM crmInstances ORDER BY InstanceID";
				using (SqlDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
						ids.Add(Convert.ToInt32(dr[0]));
				}
			}
			return ids;
		}

		public static bool IsInstanceExpired(int instanceId)
		{
			DateTime? expires = GetExpirationDate(instanceId);
			// A missing expiration date counts as expired, and the comparison uses local time.
			return !expires.HasValue || expires.Value < DateTime.Now;
		}

		public static string GetInstanceName(int instanceId)
		{
			object o = ExecuteScalar("SELECT Name FROM crmInstances WHERE InstanceID=@InstanceID", "@InstanceID", instanceId);
			return (o == null || o is DBNull) ? "" : o.ToString();
		}

		public static string GetInstanceCustomDomain(int instanceId)
		{
			object o = ExecuteScalar("SELECT CustomDomain FROM crmInstances WHERE InstanceID=@InstanceID", "@InstanceID", instanceId);
			return (o == null || o is DBNull) ? "" : o.ToString();
		}

		public static void SetInstanceCustomDomain(int instanceId, string domain)
		{
			ExecuteNonQuery("UPDATE crmInstances SET CustomDomain=@CustomDomain WHERE InstanceID=@InstanceID",
				"@CustomDomain", domain, "@InstanceID", instanceId);
		}

		public static string GetInstanceUrlByCustomDomain(string domain)
		{
			if (string.IsNullOrEmpty(domain))
				return "";
			return "http://" + domain;
		}

		public static string GetInstanceUrlByName(string name)
		{
			return "http://" + name + "." + InstanceHost;
		}

		public static bool CheckInstanceNameAvailability(string name)
		{
			// The current instance is excluded, so keeping its own name counts as available.
			object o = ExecuteScalar("SELECT COUNT(*) FROM crmInstances WHERE Name=@Name AND InstanceID<>@InstanceID",
				"@Name", name, "@InstanceID", CurrentInstanceID);
			return Convert.ToInt32(o) == 0;
		}

		public static int? GetInstanceIdByEmailAddress(IEnumerable<string> addresses)
		{
			foreach (string address in addresses)
			{
				// Addresses are tried in the order given, and the first that matches a
				// FromAddress, ReplyToAddress or MailCheckerPOPLogin setting wins. The inner join
				// skips settings rows with no matching instance.
				object o = ExecuteScalar(@"SELECT crmSettings.InstanceID FROM crmSettings
					INNER JOIN crmInstances ON crmInstances.InstanceID=crmSettings.InstanceID
					WHERE crmSettings.FromAddress=@Address OR crmSettings.ReplyToAddress=@Address OR crmSettings.MailCheckerPOPLogin=@Address",
					"@Address", address);
				if (o != null)
					return Convert.ToInt32(o);
			}
			return null;
		}

		public static int? GetInstanceIdByEmailHeaders(HeaderCollection headers)
		{
			List<string> addresses = new List<string>();
			// Candidates are queued header by header in this order, so an address from an earlier
			// header wins over a later one that also matches.
			foreach (string header in _deliveryHeaders)
				AddAddresses(addresses, headers.GetValues(header), false);
			// every delivery hop adds a Delivered-To on top, so the original one is the last
			AddAddresses(addresses, headers.GetValues("Delivered-To"), true);

			return GetInstanceIdByEmailAddress(addresses);
		}
		#endregion

		#region private
		private static string InstanceHost
		{
			get { return (ConfigurationManager.AppSettings["InstanceHost"] ?? "").Trim(); }
		}

		private static string GetRequestHost(HttpContext context)
		{
			HttpRequest request;
			try
			{
				request = context.Request;
			}
			catch (HttpException)	// no request in this context (application start)
			{
				return "";
			}
			// The Host value keeps any port, so "name.host:8080" matches neither CustomDomain nor
			// the suffix below.
			string host = request.Headers["Host"];
			if (string.IsNullOrEmpty(host) && request.Url != null)
				host = request.Url.Authority;
			return (host ?? "").Trim().ToLowerInvariant();
		}

		/// <summary>
		/// An empty host gives 0. For example, with InstanceHost "host.tld", the host
		/// "demo.host.tld" yields the suffix ".host.tld" and the name "demo". A host outside the
		/// suffix gives 0, an empty InstanceHost gives the suffix "." and so 0, and a suffix match
		/// with an unknown name throws.
		/// </summary>
		private static int GetInstanceIdByHost(string host)
		{
			if (host == "")
				return 0;

			object o = ExecuteScalar("SELECT InstanceID FROM crmInstances WHERE CustomDomain=@Host", "@Host", host);
			if (o != null && !(o is DBNull))
				return Convert.ToInt32(o);

			string suffix = "." + InstanceHost.ToLowerInvariant();
			if (suffix == "." || !host.EndsWith(suffix))
				return 0;
			string name = host.Substring(0, host.Length - suffix.Length);

			o = ExecuteScalar("SELECT InstanceID FROM crmInstances WHERE Name=@Name", "@Name", name);
			if (o == null || o is DBNull)
				throw new InstanceNotFoundException("Instance '" + name + "' not found.");
			return Convert.ToInt32(o);
		}

		private static DateTime? GetExpirationDate(int instanceId)
		{
			object o = ExecuteScalar("SELECT ExpirationDate FROM crmInstances WHERE InstanceID=@InstanceID", "@InstanceID", instanceId);
			if (o == null || o is DBNull)
				return null;
			return Convert.ToDateTime(o);
		}

		private static void AddAddresses(List<string> addresses, IList<string> values, bool reverse)
		{
			// On an IList this resolves to LINQ's Enumerable.Reverse, which returns a reversed
			// sequence and leaves the list unchanged.
			IEnumerable<string> ordered = reverse ? values.Reverse() : values;
			foreach (string value in ordered)
			{
				foreach (Match m in _addressRegex.Matches(value))
					addresses.Add(m.Value);
			}
		}

		private static object ExecuteScalar(string sql, params object[] parameters)
		{
			using (SqlConnection conn = DBUtils.GetNewOpenConnection())
			using (SqlCommand cmd = NewCommand(conn, sql, parameters))
				return cmd.ExecuteScalar();
		}

		private static void ExecuteNonQuery(string sql, params object[] parameters)
		{
			using (SqlConnection conn = DBUtils.GetNewOpenConnection())
			using (SqlCommand cmd = NewCommand(conn, sql, parameters))
				cmd.ExecuteNonQuery();
		}

		private static SqlCommand NewCommand(SqlConnection conn, string sql, object[] parameters)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.CommandText = sql;
			// Parameters are read as name/value pairs and a trailing unpaired name is ignored; for
			// example, ("@A", 1, "@B") adds only @A.
			for (int i = 0; i + 1 < parameters.Length; i += 2)
				cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
			return cmd;
		}
		#endregion
	}
}

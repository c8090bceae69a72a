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
	/// <summary>
	/// Instances (tenants), kept in the crmInstances table (InstanceID, Name, CustomDomain,
	/// CustomerID, IsTrial, ExpirationDate). Instance 0 is the self-hosted installation.
	/// The current instance comes from the request's host alone: a host equal to an instance's
	/// CustomDomain, or "&lt;Name&gt;.&lt;InstanceHost&gt;" (appSetting InstanceHost) gives that
	/// instance; any other host is instance 0. Everything else works without a request.
	/// </summary>
	public static class Instance
	{
		private const string ItemsKey = "NorviNix.Instance.CurrentInstanceID";

		private static readonly Regex _nameRegex = new Regex(@"^[a-zA-Z0-9]([a-zA-Z0-9\-]*[a-zA-Z0-9])?$", RegexOptions.Compiled);
		private static readonly Regex _addressRegex = new Regex(@"[^\s<>,;:""'()\[\]]+@[^\s<>,;:""'()\[\]]+", RegexOptions.Compiled);

		// Headers that carry the address a message was delivered to, original recipient first.
		private static readonly string[] _deliveryHeaders = { "X-Original-To", "X-Envelope-To", "Envelope-To" };

		#region current instance
		/// <summary>
		/// The instance the current request is for. Throws InstanceNotFoundException when the
		/// host names an instance that does not exist. Without a request it is 0.
		/// </summary>
		public static int CurrentInstanceID
		{
			get
			{
				HttpContext context = HttpContext.Current;
				if (context == null)
					return 0;

				object cached = context.Items[ItemsKey];
				if (cached != null)
					return (int)cached;

				int id = GetInstanceIdByHost(GetRequestHost(context));
				context.Items[ItemsKey] = id;
				return id;
			}
		}

		/// <summary>
		/// The name of the current instance. Setting it renames the instance, which changes its
		/// address (GetInstanceUrlByName).
		/// </summary>
		public static string CurrentInstanceName
		{
			get { return GetInstanceName(CurrentInstanceID); }
			set
			{
				ExecuteNonQuery("UPDATE crmInstances SET Name=@Name WHERE InstanceID=@InstanceID",
					"@Name", (value ?? "").Trim(), "@InstanceID", CurrentInstanceID);
			}
		}

		public static int CurrentInstanceCustomerID
		{
			get
			{
				object o = ExecuteScalar("SELECT CustomerID FROM crmInstances WHERE InstanceID=@InstanceID", "@InstanceID", CurrentInstanceID);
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

		/// <summary>
		/// The stored expiration date of the current instance; DateTime.MinValue when there is
		/// none.
		/// </summary>
		public static DateTime GetCurrentInstanceExpirationDate()
		{
			DateTime? expires = GetExpirationDate(CurrentInstanceID);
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

		/// <summary>
		/// True when the instance's expiration date has passed. An instance with no row or no
		/// date counts as expired.
		/// </summary>
		public static bool IsInstanceExpired(int instanceId)
		{
			DateTime? expires = GetExpirationDate(instanceId);
			return !expires.HasValue || expires.Value < DateTime.Now;
		}

		public static string GetInstanceName(int instanceId)
		{
			object o = ExecuteScalar("SELECT Name FROM crmInstances WHERE InstanceID=@InstanceID", "@InstanceID", instanceId);
			return (o == null || o is DBNull) ? "" : o.ToString();
		}

		/// <summary>
		/// The instance's custom domain, "" when it has none.
		/// </summary>
		public static string GetInstanceCustomDomain(int instanceId)
		{
			object o = ExecuteScalar("SELECT CustomDomain FROM crmInstances WHERE InstanceID=@InstanceID", "@InstanceID", instanceId);
			return (o == null || o is DBNull) ? "" : o.ToString();
		}

		/// <summary>
		/// Stores the host name the instance is also reached at ("crm.example.com"). An empty
		/// value removes the custom domain.
		/// </summary>
		public static void SetInstanceCustomDomain(int instanceId, string domain)
		{
			domain = NormalizeDomain(domain);
			ExecuteNonQuery("UPDATE crmInstances SET CustomDomain=@CustomDomain WHERE InstanceID=@InstanceID",
				"@CustomDomain", domain == "" ? (object)DBNull.Value : domain, "@InstanceID", instanceId);
		}

		/// <summary>
		/// "http://&lt;domain&gt;", or "" when there is no domain.
		/// </summary>
		public static string GetInstanceUrlByCustomDomain(string domain)
		{
			domain = NormalizeDomain(domain);
			if (domain == "")
				return "";
			return "http://" + domain;
		}

		/// <summary>
		/// "http://&lt;name&gt;.&lt;InstanceHost&gt;", without a trailing slash.
		/// </summary>
		public static string GetInstanceUrlByName(string name)
		{
			return "http://" + name + "." + InstanceHost;
		}

		/// <summary>
		/// True when the name can be used by the current instance: it is a valid host name label
		/// (letters, digits, inner hyphens) and no other instance has it. The current instance's
		/// own name counts as free.
		/// </summary>
		public static bool CheckInstanceNameAvailability(string name)
		{
			name = (name ?? "").Trim();
			if (!_nameRegex.IsMatch(name))
				return false;
			object o = ExecuteScalar("SELECT COUNT(*) FROM crmInstances WHERE Name=@Name AND InstanceID<>@InstanceID",
				"@Name", name, "@InstanceID", CurrentInstanceID);
			return Convert.ToInt32(o) == 0;
		}

		/// <summary>
		/// The instance that one of the addresses belongs to: an address belongs to an instance
		/// when it is that instance's From, Reply-To or incoming mailbox address in crmSettings.
		/// Addresses are tried in order; one claimed by several instances is passed over. Null
		/// when none matches.
		/// </summary>
		public static int? GetInstanceIdByEmailAddress(IEnumerable<string> addresses)
		{
			if (addresses == null)
				return null;

			foreach (string raw in addresses)
			{
				if (string.IsNullOrWhiteSpace(raw))
					continue;
				string address = raw.Trim();
				if (address.IndexOf('@') < 0)
					continue;

				List<int> ids = new List<int>();
				using (SqlConnection conn = DBUtils.GetNewOpenConnection())
				using (SqlCommand cmd = new SqlCommand())
				{
					cmd.Connection = conn;
					cmd.CommandText = @"SELECT DISTINCT crmSettings.InstanceID FROM crmSettings
						INNER JOIN crmInstances ON crmInstances.InstanceID=crmSettings.InstanceID
						WHERE crmSettings.FromAddress=@Address OR crmSettings.ReplyToAddress=@Address OR crmSettings.MailCheckerPOPLogin=@Address";
					cmd.Parameters.AddWithValue("@Address", address);
					using (SqlDataReader dr = cmd.ExecuteReader())
					{
						while (dr.Read())
							ids.Add(Convert.ToInt32(dr[0]));
					}
				}
				if (ids.Count == 1)
					return ids[0];
			}
			return null;
		}

		/// <summary>
		/// The instance a message was delivered for, from the delivery headers (X-Original-To,
		/// X-Envelope-To, Envelope-To, then Delivered-To from the earliest delivery on), with the
		/// same rule as GetInstanceIdByEmailAddress. Null when none matches.
		/// </summary>
		public static int? GetInstanceIdByEmailHeaders(HeaderCollection headers)
		{
			if (headers == null)
				return null;

			List<string> addresses = new List<string>();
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
			string host = request.Headers["Host"];
			if (string.IsNullOrEmpty(host) && request.Url != null)
				host = request.Url.Authority;
			return (host ?? "").Trim().ToLowerInvariant();
		}

		/// <summary>
		/// A host equal to a custom domain gives its instance; "&lt;Name&gt;.&lt;InstanceHost&gt;"
		/// gives the instance of that name or throws; any other host is instance 0.
		/// </summary>
		private static int GetInstanceIdByHost(string host)
		{
			if (host == "")
				return 0;

			// a custom domain may be stored with or without the port the request came in on
			int colon = host.LastIndexOf(':');
			string hostName = colon > 0 ? host.Substring(0, colon) : host;
			object o = ExecuteScalar("SELECT InstanceID FROM crmInstances WHERE CustomDomain=@Host OR CustomDomain=@HostName ORDER BY CustomDomain DESC",
				"@Host", host, "@HostName", hostName);
			if (o != null && !(o is DBNull))
				return Convert.ToInt32(o);

			string name = GetInstanceNameFromHost(host, InstanceHost);
			if (name == null)
				return 0;

			o = ExecuteScalar("SELECT InstanceID FROM crmInstances WHERE Name=@Name", "@Name", name);
			if (o == null || o is DBNull)
				throw new InstanceNotFoundException("Instance '" + name + "' not found.");
			return Convert.ToInt32(o);
		}

		/// <summary>
		/// "&lt;Name&gt;" from a host "&lt;Name&gt;.&lt;InstanceHost&gt;"; null for any other host.
		/// </summary>
		private static string GetInstanceNameFromHost(string host, string instanceHost)
		{
			host = (host ?? "").Trim().ToLowerInvariant();
			instanceHost = (instanceHost ?? "").Trim().ToLowerInvariant();
			if (instanceHost == "" || host.Length <= instanceHost.Length + 1 || !host.EndsWith("." + instanceHost))
				return null;
			return host.Substring(0, host.Length - instanceHost.Length - 1);
		}

		private static DateTime? GetExpirationDate(int instanceId)
		{
			object o = ExecuteScalar("SELECT ExpirationDate FROM crmInstances WHERE InstanceID=@InstanceID", "@InstanceID", instanceId);
			if (o == null || o is DBNull)
				return null;
			return Convert.ToDateTime(o);
		}

		private static string NormalizeDomain(string domain)
		{
			domain = (domain ?? "").Trim();
			if (domain.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
				domain = domain.Substring(7);
			else if (domain.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				domain = domain.Substring(8);
			return domain.TrimEnd('/').ToLowerInvariant();
		}

		private static void AddAddresses(List<string> addresses, IList<string> values, bool reverse)
		{
			if (values == null)
				return;
			IEnumerable<string> ordered = reverse ? values.Reverse() : values;
			foreach (string value in ordered)
			{
				if (value == null)
					continue;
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

		/// <summary>A command on the connection; parameters come as name, value, name, value...</summary>
		private static SqlCommand NewCommand(SqlConnection conn, string sql, object[] parameters)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.CommandText = sql;
			for (int i = 0; i + 1 < parameters.Length; i += 2)
				cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
			return cmd;
		}
		#endregion
	}
}

using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace NorviNix
{
	/// <summary>
	/// Logs errors and mails error reports. Nothing here throws: it is called from catch blocks,
	/// from Application_Error and from timer threads.
	/// Log: standard error, plus App_Data/errors.log when the application has an App_Data folder.
	/// Mail: through the EmailErrorSMTPHost/Port/User/Password/UseSSL/From appSettings; reports for
	/// support go to the EmailErrorTo appSetting (one address or several separated by commas).
	/// </summary>
	public static class ExceptionHandler
	{
		private static readonly object _logLock = new object();

		public static void LogException(string message, Exception ex)
		{
			Log(message + Environment.NewLine + (ex != null ? ex.ToString() : ""));
		}

		/// <summary>
		/// Logs the error and mails it, with the requested URL when there is a request, to
		/// support (EmailErrorTo).
		/// </summary>
		public static void SendErrorReport(Exception ex)
		{
			try
			{
				string text = ex != null ? ex.ToString() : "(no exception)";
				HttpContext context = HttpContext.Current;
				if (context != null)
				{
					try
					{
						text = "URL: " + context.Request.Url + Environment.NewLine + Environment.NewLine + text;
					}
					catch
					{
					}
				}
				LogException("Unhandled error", ex);
				Mail(SupportRecipients(), text);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Logs the text and mails it to support (EmailErrorTo).
		/// </summary>
		public static void SendErrorReport(string text)
		{
			try
			{
				Log("Error report: " + text);
				Mail(SupportRecipients(), text);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Logs the text and mails it to the given recipients.
		/// </summary>
		public static void SendErrorReport(string text, string[] recipients)
		{
			try
			{
				Log("Error report to " + (recipients != null ? string.Join(", ", recipients) : "") + ": " + text);
				Mail(recipients, text);
			}
			catch
			{
			}
		}

		private static string[] SupportRecipients()
		{
			string to = ConfigurationManager.AppSettings["EmailErrorTo"];
			if (string.IsNullOrWhiteSpace(to))
				return new string[0];
			return to.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
		}

		private static void Mail(string[] recipients, string text)
		{
			try
			{
				if (recipients == null || recipients.Length == 0)
					return;
				string host = ConfigurationManager.AppSettings["EmailErrorSMTPHost"];
				string from = ConfigurationManager.AppSettings["EmailErrorFrom"];
				if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(from))
					return;

				string user = ConfigurationManager.AppSettings["EmailErrorSMTPUser"];
				int port;
				if (!int.TryParse(ConfigurationManager.AppSettings["EmailErrorSMTPPort"], out port))
					port = 25;

				AsyncSendMail mail = new AsyncSendMail(host.Trim(), !string.IsNullOrEmpty(user), user,
					ConfigurationManager.AppSettings["EmailErrorSMTPPassword"], port,
					ConfigurationManager.AppSettings["EmailErrorUseSSL"] == "true",
					recipients, from.Trim(), null, "CRM error report", text, null, false, null, true);
				mail.SendAsynchronously();
			}
			catch (Exception ex)
			{
				LogException("Error sending an error report", ex);
			}
		}

		private static void Log(string text)
		{
			try
			{
				string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine;
				Console.Error.Write(line);

				string appPath = HttpRuntime.AppDomainAppPath;
				if (string.IsNullOrEmpty(appPath))
					return;
				string dataDir = Path.Combine(appPath, "App_Data");
				if (!Directory.Exists(dataDir))
					return;
				lock (_logLock)
				{
					File.AppendAllText(Path.Combine(dataDir, "errors.log"), line);
				}
			}
			catch
			{
			}
		}
	}
}

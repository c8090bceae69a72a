/*
 * Writes timestamped error text to standard error and mails error reports through AsyncSendMail,
 * using SMTP settings from appSettings. Every public method catches its own failures, so reporting
 * an error never throws to the caller. When recipients, host or sender are missing, the mail is
 * silently skipped and only the log line is written.
 */
using System;
using System.Configuration;
using System.Web;

namespace NorviNix
{
	public static class ExceptionHandler
	{
		public static void LogException(string message, Exception ex)
		{
			Log(message + Environment.NewLine + (ex != null ? ex.ToString() : ""));
		}

		public static void SendErrorReport(Exception ex)
		{
			try
			{
				string text = ex != null ? ex.ToString() : "(no exception)";
				HttpContext context = HttpContext.Current;
				if (context != null)
				{
					// Request can throw outside a real request, so the URL prefix is optional and
					// its failure is ignored.
					try
					{
						text = "URL: " + context.Request.Url + Environment.NewLine + Environment.NewLine + text;
					}
					catch
					{
					}
				}
				LogException("Unhandled error", ex);
				// EmailErrorTo is split on commas and semicolons without trimming; a value like
				// "p,q;" yields two entries.
				Mail(SupportRecipients(), text);
			}
			catch
			{
			}
		}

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
				// The port defaults to 25 when the setting is missing or not a number. SMTP
				// authentication is turned on only when EmailErrorSMTPUser is non-empty, and SSL
				// only for the exact string "true".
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
				// The timestamp uses local time.
				string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine;
				Console.Error.Write(line);
			}
			catch
			{
			}
		}
	}
}

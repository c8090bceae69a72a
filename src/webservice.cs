/*
 * Exposes SOAP web methods guarded by the configured shared secret. One returns the current
 * instance's companies as a table, and one accepts a raw email and feeds it to the mail processor.
 */
using System;
using System.Data;
using System.Web.Services;

using System.Collections.Generic;
using System.Net.Mail;
using System.Web.Security;
using NorviNix;
using ZendeBex.BusinessLayer;
using System.Web;
using System.Web.Script.Services;
using Limilabs.Mail;

namespace ZendeBex
{
	[WebService(Namespace = "http://www.jitbit.com/crm-software/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	public class webservice : WebService
	{
		[WebMethod(EnableSession = true)]
		public DataTable GetCompaniesList(string sharedSecret)
		{
			// A rejected secret yields null rather than an error.
			if (!VerifySharedSecret(sharedSecret)) return null;

			List<string> fieldNames;
			DataTable res = Company.GetCompanies(NorviNix.Instance.CurrentInstanceID, out fieldNames, null, null, null, null);
			res.TableName = "Companies";
			return res;
		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod(ResponseFormat = ResponseFormat.Json)]
		public string PushEmail() 
		{			
			// Values are read from the request itself rather than method parameters, so they can
			// arrive as query or form fields.
			string sharedSecret = Context.Request["sharedSecret"];
			string message = Context.Request["message"];			
			
			if (string.IsNullOrEmpty(sharedSecret) || string.IsNullOrEmpty(message))
				return "Invalid parameters passed";

			if (!VerifySharedSecret(sharedSecret))
				return "Auth failed for this shared secret: " + sharedSecret;


			try
			{
				//need to replace line strange symbols to be correct LF's. Don't ask me why
				message = EmailProcessingHelpers.PrepareEmailForParsing(message);

				var m = new MailBuilder().CreateFromEml(message);				
				MailChecker.ProcessEmailObject(m, null,true);
			}
			catch (Exception ex)
			{
				// On failure, the error message and stack trace are returned as the result text.
				return ex.Message + "\n\n" + ex.StackTrace;
			}
			// Success writes "OK" directly as plain text and ends the response.
			Context.Response.ContentType = "text/plain";
			Context.Response.Write("OK");
			Context.Response.End();
			return "OK";	
		}


		/// <summary>
		/// An empty configured secret rejects every caller. A mismatch is logged before the
		/// brute-force check, so once that check trips even the correct secret is refused.
		/// </summary>
		bool VerifySharedSecret(string sharedSecret)
		{
			if (string.IsNullOrEmpty(Settings.AutoLoginSharedSecret))
				return false;

			var isValid = Settings.AutoLoginSharedSecret == sharedSecret;

			if (!isValid)
				Login.LogInvalidLoginAttempt(Context);

			if (Login.IsBruteForce(Context))
				return false;

			return isValid;
		}
	}
}

/*
 * Sends outgoing mail for an instance, choosing between the instance's own SMTP settings and the
 * application-wide ones from config, then hands the message to AsyncSendMail. Every message goes
 * through Send. SendEmailToCompany and SendEmailToContact build an HTML message from BBCode and
 * send it through Send. They then log a plain-text note of it through Comments, so the email
 * appears in the entity's history.
 */
using System.Net.Mail;
using NorviNix;
using System;
using System.Web;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace ZendeBex.BusinessLayer
{
	public static class SendMail
	{
		public static void Send(string[] to, string subject, string body, string replyTo, string fromName, 
			int? instanceId = null, bool sendSyncronously = false, List<Attachment> attachments = null, bool html = false)
		{
			// A null or empty recipient list, or an expired instance below, ends the call silently
			// with nothing sent.
			if ((to == null) || (to.Length == 0))
				return;
			
			if (instanceId == null)
				instanceId = Instance.CurrentInstanceID;

			if (Instance.IsInstanceExpired((int)instanceId))
				return;

			// Line breaks become spaces, then the regex turns any remaining control character into
			// a space as well, e.g. "Re:\tOrder" becomes "Re: Order".
			subject = subject.Replace(Environment.NewLine, " "); //do not allow new lines in subject, that's just wrong
            //also remove cntrl chars
            subject = Regex.Replace(subject, @"[\x00-\x1f]", " "); //http://stackoverflow.com/questions/3243872/how-to-remove-\x00-from-a-string-in-c-net/22815473#22815473

			string host, user, password, from;
			bool auth,ssl;
			int port;

			Settings.InstanceSettings instSettings = Settings.GetParticularInstanceSettingsObject((int)instanceId);

			//get SMTP settings
			//instances set to use the default SMTP take the main account from the config
			if ((instanceId != 0) && (instSettings.UseDefaultSmtp))
			{
				// Instance 0 always uses its own settings; other instances use the config values
				// when UseDefaultSmtp is set, with authentication switched on whenever the user
				// key is non-empty.
				host = ConfigurationManager.AppSettings["EmailErrorSMTPHost"];
				auth = ConfigurationManager.AppSettings["EmailErrorSMTPUser"] != "";
				user = ConfigurationManager.AppSettings["EmailErrorSMTPUser"];
				password = ConfigurationManager.AppSettings["EmailErrorSMTPPassword"];
				port = int.Parse(ConfigurationManager.AppSettings["EmailErrorSMTPPort"]);
				ssl = ConfigurationManager.AppSettings["EmailErrorUseSSL"] == "true";
				from = ConfigurationManager.AppSettings["EmailErrorFrom"];
			}
			else
			{
				host = instSettings.SMTPServer;
				auth = instSettings.SMTPAuth;
				user = instSettings.SMTPUser;
				password = instSettings.SMTPPassword;
				port = instSettings.SMTPPort;
				ssl = instSettings.SMTPUseSSL;
				from = instSettings.FromAddress;
			}

			//if no reply-to address given - set the default one
			if (String.IsNullOrEmpty(replyTo))
				replyTo = instSettings.ReplyToAddress;

			//the mail checker address receives incoming mail, make sure not to send anything to it to prevent loops
			if (instSettings.MailCheckerPOPLogin.IndexOf("@")>-1)
				to = to.Select(x => x.ToLower()).Except(new[] { instSettings.MailCheckerPOPLogin.ToLower() }).ToArray();

			// The body always has its BBCode stripped, even when html is true. When the mail
			// checker address was filtered out above, the recipients have also been lowercased and
			// deduplicated by Except.
			AsyncSendMail asm = new AsyncSendMail(host, auth, user, password, port, ssl, to, from, fromName, subject, body.StripBBCode(), replyTo, html, attachments, true);
			// Synchronous sending happens only on request; by default the call returns before
			// delivery completes.
			if (sendSyncronously)
			{
				asm.SendSynchronously(false);
				return;
			}
			asm.SendAsynchronously();
		}

		public static void SendEmailToCompany(int fromUserId, int companyId, string subj, string body, string replyToEmail, List<Attachment> attachments = null)
		{
			string companyEmail = Company.GetCompanyEmail(companyId);
			// The email gets the body converted to HTML, while the logged note stores the stripped
			// text; user ID 0 stores the note without an author.
			SendMail.Send(new string[]{companyEmail}, subj, body.BBCode2HTML("", true), replyToEmail, User.GetUserFullName(fromUserId), attachments: attachments, html: true);
			Comments.AddCommentToCompany(companyId, 0, String.Format("sent email to company:\r\n\r\n[u]subject[/u]:{0}\r\n\r\n[u]body[/u]:{1}", subj, body.StripBBCode()),
				CommentType.OutgoingEmail);
		}

		public static void SendEmailToContact(int fromUserId, int contactId, string subj, string body, string replyToEmail, List<Attachment> attachments = null)
		{
			string contactEmail = Contact.GetContactEmail(contactId);
			SendMail.Send(new string[] { contactEmail }, subj, body.BBCode2HTML("", true), replyToEmail, User.GetUserFullName(fromUserId), attachments: attachments, html: true);
			Comments.AddCommentToContact(contactId, 0, String.Format("sent email to contact:\r\n\r\n[u]subject[/u]:{0}\r\n\r\n[u]body[/u]:{1}", subj, body.StripBBCode()),
				CommentType.OutgoingEmail);
		}
	}
}

/*
 * Polls mailboxes on a 30-second timer and turns incoming emails into comments on matching
 * contacts or companies. StartMailChecker recreates the timer and marks the instance list to be
 * rebuilt. On each tick, OnTimer holds a class-wide lock and counts down each enabled instance's
 * interval; when an interval runs out, it fetches messages through GetNext5Emails from that
 * instance's POP or IMAP server and passes each to ProcessEmailObject. When there is more than one
 * instance, it also drains a central error mailbox configured in app settings. Per-instance
 * failures go to LogMailCheckerError, which counts them and emails the instance's admins on every
 * eleventh error.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using NorviNix;
using Limilabs.Mail;
using Limilabs.Mail.Headers;

namespace ZendeBex.BusinessLayer
{
	public static class MailChecker
	{
		private static Timer _mailCheckerTimer = null;

		/// <summary>
		/// Set while a tick is processing and reset in that tick's finally block.
		/// </summary>
		private static bool _checkInProgress = false;

		/// <summary>
		/// When set, the next tick rebuilds _instanceIntervals from the current list of instances.
		/// </summary>
		private static bool _refillInstanceColletion = false;
		/// <summary>
		/// Seconds left until each instance's next mailbox check, keyed by instance ID.
		/// </summary>
		private static Dictionary<int, int> _instanceIntervals = null;
		private static Dictionary<int, int> _instanceErrorsCounters = null;
		private static bool _isMultiInstance = false;
        /// <summary>
        /// Consecutive mail-check errors per instance since the last admin notification.
        /// </summary>
        private static Dictionary<int, int> _instanceErrorCounters = new Dictionary<int, int>();
        /// <summary>
        /// Matches single quotes, double quotes and angle brackets, which are stripped from sender
        /// addresses.
        /// </summary>
        private static Regex _emailValidatorReplace = new Regex(@"['""<>]", RegexOptions.Compiled);

		public static void StartMailChecker()
		{
			// Stopping first ensures that repeated starts never leave two timers running.
			StopMailChecker();
			_refillInstanceColletion = true;
			TimeSpan interval = TimeSpan.FromSeconds(30);
			// The first tick comes after 30 seconds and the rest every 30 seconds; OnTimer
			// subtracts the same 30 from each countdown.
			_mailCheckerTimer = new Timer(OnTimer, null, interval, interval);
		}

		public static void StopMailChecker()
		{
			if (_mailCheckerTimer != null)
			{
				_mailCheckerTimer.Change(Timeout.Infinite, Timeout.Infinite);
				_mailCheckerTimer.Dispose();
				_mailCheckerTimer = null;
			}
		}

		private static void OnTimer(object state)
		{
			// Ticks run under a lock on the type, so a slow check delays the next tick instead of
			// overlapping it.
			lock (typeof(MailChecker))
			{
				if(_checkInProgress)
					return;
				_checkInProgress = true;
				try
				{
					//process current instance if mail checker is enabled for it
					if(_instanceIntervals == null || _refillInstanceColletion)
					{
						FillInstanceCollection();
						_isMultiInstance = _instanceIntervals.Count > 1;
					}
					
					// Loops over a copy of the keys because the loop body assigns into the
					// dictionary, which would break enumeration of its live key collection.
					foreach(int instanceId in new List<int>(_instanceIntervals.Keys))
					{
						Settings.InstanceSettings instanceSettings = Settings.GetParticularInstanceSettingsObject(instanceId);
						// Disabled and expired instances are skipped before the decrement, so
						// their countdown does not move.
						if(instanceSettings == null || ! instanceSettings.MailCheckerEnabled)
							continue;
						if( NorviNix.Instance.IsInstanceExpired(instanceId) ) //trial expired
							continue;
						// Countdowns start at 0, so the first tick checks at once. With
						// MailCheckerInterval 120, the reset value of 120 goes to 90, 60, 30 and
						// then 0, so the check repeats every fourth tick (120 seconds). Math.Abs
						// makes a negative interval positive; an interval of 0 checks on every
						// tick.
						_instanceIntervals[instanceId] -= 30;
						if(_instanceIntervals[instanceId]>0)
							continue;
						_instanceIntervals[instanceId] = Math.Abs(instanceSettings.MailCheckerInterval);

						try
						{
							foreach(IMail msg in EmailProcessingHelpers.GetNext5Emails(
								instanceSettings.MailCheckerIsImap ? ServerType.IMAP : ServerType.POP,
								instanceSettings.MailCheckerPOPServer,
								instanceSettings.MailCheckerPOPPort,
								instanceSettings.MailCheckerUseSSL,
								instanceSettings.MailCheckerPOPLogin,
								instanceSettings.MailCheckerPOPPassword))
							{
								ProcessEmailObject(msg, instanceId);
							}
						}catch(Exception ex)
						{
							// A failure in one instance is logged and counted, and the loop moves
							// on to the other instances.
							LogMailCheckerError(instanceId, ex);
						}
					}//end foreach instance

					#region EMAIL ERRORS
					//process emails from "email errors"-centralized email
					if (_isMultiInstance)
					{
						// Any missing setting ends the tick without checking the error mailbox;
						// the finally block still clears the in-progress flag.
						string popHost = ConfigurationManager.AppSettings["EmailErrorPOPHost"];
						if (popHost == null)
							return;
						string popPort = ConfigurationManager.AppSettings["EmailErrorPOPPort"];
						if (popPort == null)
							return;
						string popUser = ConfigurationManager.AppSettings["EmailErrorPOPUser"];
						if (popUser == null)
							return;
						string popPassword = ConfigurationManager.AppSettings["EmailErrorPOPPsw"];
						if (popPassword == null)
							return;
						// SSL is used only when the setting is exactly "true".
						bool isSSL = ConfigurationManager.AppSettings["EmailErrorPOPUseSSL"] == "true";
						foreach (IMail msg in EmailProcessingHelpers.GetNext5Emails(
							ServerType.POP, popHost, int.Parse(popPort), isSSL, popUser,
							popPassword))
						{
							// A null instance makes ProcessEmailObject work out the instance from
							// the recipients or the headers.
							ProcessEmailObject(msg, null);
						}//processing error emails if multi-instance app
					}
					#endregion//EMAIL ERRORS
				}
				catch (Exception ex)
				{
					// Catches errors outside the per-instance try, such as building the instance
					// list or reading the error mailbox, then logs and reports them.
					ExceptionHandler.LogException("Error processing incoming email", ex);
					ExceptionHandler.SendErrorReport(ex);
				}
				finally
				{
					_checkInProgress = false;
				}
			}
		}

        /// <summary>
        /// A null instance is only logged. Instance 0 is logged and reported to support, and its
        /// admins get no notification. NullReferenceExceptions are never counted. Every other error
        /// is counted per instance.
        /// </summary>
        private static void LogMailCheckerError(int? instanceId, Exception ex)
        {
            string instanceIdString = instanceId.HasValue?instanceId.ToString():"";
			ExceptionHandler.LogException("Error processing incoming email for the instance " + instanceIdString, ex);

            if (!instanceId.HasValue)
                return;

            if (instanceId == 0) //send error report to support
                ExceptionHandler.SendErrorReport(instanceIdString + ": " + ex);

            if(instanceId == 0) { //this is a centralized support mailbox - do not send notifications to every instance
                return;
            }

            //some exceptions are barely useful, let's bypass notifications for such exceptions
            if(ex is NullReferenceException) {
                return;
            }

            //if it's a recurring error (e.g. settings are misconfigured) notify admin, but only once per 10 errors
            if (!_instanceErrorCounters.ContainsKey(instanceId.Value))
                _instanceErrorCounters.Add(instanceId.Value, 0);
            
            _instanceErrorCounters[instanceId.Value]++;

            // Errors 1 to 10 are only counted; the 11th emails the instance's admin users and
            // resets the count to 0.
            if (_instanceErrorCounters[instanceId.Value] > 10) //default error limit is 10
            {
                const string statement = "Error while checking emails. Error text: " + "{0}" +
                                         "\n\nPlease make sure you have specified the correct inccoming email server address & port, and/or username-password in the CRM admin panel - 'email settings' - 'Incoming mail servers'.";
                ExceptionHandler.SendErrorReport(string.Format(statement, ex.Message), 
                    User.GetAdminUsers(instanceId.Value).Select(u => u.Email).ToArray());
                _instanceErrorCounters[instanceId.Value] = 0;
            }
        }

		/// <summary>
		/// Every instance starts with a countdown of 0, so each one is checked on the next tick.
		/// </summary>
		private static void FillInstanceCollection()
		{
			var ids = NorviNix.Instance.GetInstanceIDs();
			_instanceIntervals = new Dictionary<int, int>(ids.Count);
			for(int i=0;i<ids.Count;i++)
				_instanceIntervals.Add(ids[i], 0);
			_refillInstanceColletion = false;
		}

		/// <summary>
		/// Fetches messages from a fixed POP mailbox over SSL on port 995 and processes each one as
		/// instance 0.
		/// </summary>
		public static void UnitTest()
		{
			foreach(IMail msg in EmailProcessingHelpers.GetNext5Emails(ServerType.POP, "pop.gmail.com", 995, true, "crm@company.example", "*******"))
			{
				ProcessEmailObject(msg, 0);
			}
		}

		/// <summary>
		/// Processes a limilabs email object and creates comments for contacts or companies, or registers unknown contacts
		/// </summary>
		/// <param name="instanceId">if null, the method will try to determine instance using the 'to' field in the email</param>
		public static void ProcessEmailObject(IMail msg, int? instanceId, bool deleteUselessMessages = true)
		{
			// Messages that IsUselessMessage flags are dropped before any lookup when
			// deleteUselessMessages is true.
			if(deleteUselessMessages && EmailProcessingHelpers.IsUselessMessage(msg))
				return;
            
            // Only the first From address is used. The cleaned address is used for lookups and
            // comment text, while a new stub contact keeps the raw address.
            string fromEmail = _emailValidatorReplace.Replace(msg.From[0].Address, ""); //protection against sql injection

			// Both lookups always run; when the sender matches both a contact and a company, a
			// comment is added to each.
			int contactId = Contact.GetContactIdByEmail(fromEmail, instanceId);
			int companyId = Company.GetCompanyIdByEmail(fromEmail, instanceId);		

			// Unknown sender: the instance comes from the argument, then from the To addresses,
			// then from the headers. If none resolves, the message is ignored.
			if(contactId==0 && companyId==0)
			{
				if(!instanceId.HasValue)
					instanceId = NorviNix.Instance.GetInstanceIdByEmailAddress(msg.To.SelectMany(x=>x.GetMailboxes()).Select(x=>x.Address));
				
				if(!instanceId.HasValue)
					instanceId = NorviNix.Instance.GetInstanceIdByEmailHeaders(msg.Headers);

				if(!instanceId.HasValue)
					return;

			   var instanceSettings =  Settings.GetParticularInstanceSettingsObject(instanceId.Value);
				// Unregistered senders become stub contacts only when the instance allows it;
				// otherwise the message is ignored.
				if(!instanceSettings.MailCheckerAllowUnregisteredContacts)
					return;
				string firstName, lastName;
				// First and last names are split from the sender's display name for the stub
				// contact.
				StringUtils.GetFirstLastNameFromFullName(msg.From[0].Name, out firstName, out lastName);
				//create stub contact
				contactId = Contact.CreateContact(DBUtils.GetNewCommandObject(),
                        instanceId.Value, 
                        0,
				        0, 
				        firstName, 
				        lastName,
                        "", 
				        msg.From[0].Address,
                        "",
				        "", 
				        "", 
				        "",
				        "",
					    "",
					    "",
					    "",
                        "",
					    "",
                        true);
			}
			// The body is converted to BBCode, the markup the comment text uses, as with the
			// [color] tag below.
			string body = EmailProcessingHelpers.GetEmailBBCodeBody(msg, true);

			#region Add user-visible comment
			int commentId = 0;
			if(companyId != 0)
				commentId = Comments.AddCommentToCompany(companyId, 0, 
					"[color=#666666](email from " + fromEmail + ")[/color] " + msg.Subject + "\n\n" + body,
					CommentType.IncomingEmail, null);
			if(contactId != 0)
				commentId = Comments.AddCommentToContact(contactId, 0, 
					"[color=#666666](email from " + fromEmail + ")[/color] " + msg.Subject + "\n\n" + body,
					CommentType.IncomingEmail, null);
			#endregion

			#region ADD ATTACHMENTS TO THE COMMENT
			// commentId holds the last comment created, so when both a company and a contact
			// match, the attachments go only to the contact's comment.
			if(commentId!=0)
				foreach(FileAttachment attachment in EmailProcessingHelpers.GetAttachmentsFromMessage(msg).Select(x=>new FileAttachment(x.FileName, x.FileData)))
				{
					Attachments.AddAttachmentToComment(commentId, attachment, instanceId);
				}
			#endregion
		}
	}
}

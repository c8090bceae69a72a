/*
 * Drives the CRM's mail features end to end through a signed-in browser: the incoming-mail checker
 * over POP3 and IMAP, the PushEmail web service, the SMTP and incoming-server test buttons, and
 * mail sent for notes. The checker tests first write raw messages built by Eml into a maildir with
 * Deliver. They then change the admin settings with SaveSettings and wait with Poll for the rows
 * the checker files. RestoreSettings puts the saved page back afterwards. The outgoing tests point
 * SMTP at a local sink and read what it kept through WaitForMail. The mailbox and the settings are
 * shared between tests, so tests that change them empty or restore them in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace ZendeBex.Tests
{
	public class MailTests
	{
		/// <summary>
		/// Name prefix of the server controls in the page's content area; Fields puts it in front
		/// of each bare control id before a form is submitted.
		/// </summary>
		const string P = "ctl00$ContentPlaceHolder1$";
		/// <summary>
		/// CommentType value the note queries filter on, for notes filed from incoming email.
		/// </summary>
		const int IncomingEmail = 6;

		// dovecot's one mailbox (crm / crm), a maildir beside the SMTP sink's folder
		static readonly string MailRoot = Path.GetFullPath(Path.Combine(MailSink.Folder, "..", "dovecot", "mail"));
		static readonly string Maildir = Path.Combine(MailRoot, "Maildir");

		/// <summary>
		/// Outgoing-mail fields for the settings form, pointing SMTP at a loopback port with
		/// authentication and SSL unchecked, since a null value unchecks a box.
		/// </summary>
		static readonly (string, string)[] Outgoing =
			{ ("tbFrom", "crm@localhost.test"), ("tbSMTPServer", "127.0.0.1"), ("tbSMTPPort", "2525"), ("cbSmtpAuth", null), ("cbSMTPUseSSL", null) };

		/// <summary>
		/// Incoming-mail fields: checker on, one-minute interval, loopback server and the mailbox
		/// login. The same POP server fields carry the IMAP settings; only the port and
		/// cbMailCheckerIsImap change with imap. allowUnknown decides whether senders with no
		/// matching contact may be filed.
		/// </summary>
		static (string, string)[] Incoming(bool imap, bool allowUnknown)
		{
			return new[] { ("cbMailCheckerEnabled", "on"), ("cbMailCheckerAllowUnregisteredContacts", allowUnknown ? "on" : null),
				("tbMailCheckerInterval", "1"), ("tbPOPServer", "127.0.0.1"), ("tbPOPPort", imap ? "1143" : "1110"),
				("tbPOPLogin", "crm"), ("tbPOPPassword", "crm"), ("cbMailCheckerUseSSL", null), ("cbMailCheckerIsImap", imap ? "on" : null) };
		}

		/// <summary>
		/// Over POP3 with unknown senders refused, four messages go in: a stranger's mail, an
		/// auto-reply marked by Auto-Submitted from the known contact, the contact's order with a
		/// quoted reply and an attachment, and a mail from the company's address. Only the order
		/// and the company mail may become notes.
		/// </summary>
		[Fact]
		public void The_checker_files_an_email_from_a_known_contact_or_company_as_a_note_with_its_attachment()
		{
			var b = Browser.SignIn();
			string email = Address("kim", "known.test"), office = Address("office", "known.test"), stranger = Address("sam", "stranger.test"), subject = Browser.Unique("Order");
			Crm.InsertContact("Kim", Browser.Unique("Known"), email: email);
			int contactId = Convert.ToInt32(Db.Scalar("SELECT ContactID FROM crmContacts WHERE Email=@e", ("e", email)));
			// The company is inserted in instance 0 with its own email, so a mail from that
			// address has a company to match rather than a contact.
			Db.Exec("INSERT INTO crmCompanies (InstanceID, Name, Email) VALUES (0, @n, @e)", ("n", Browser.Unique("Known Co")), ("e", office));
			int companyId = Convert.ToInt32(Db.Scalar("SELECT CompanyID FROM crmCompanies WHERE Email=@e", ("e", office)));
			// Emptied before the save starts the checker, so messages left from other runs are not
			// filed into this test's counts.
			EmptyMailbox();
			// before holds the settings page as it was, for the finally block to put every field
			// back.
			var before = SaveSettings(b, Incoming(imap: false, allowUnknown: false));
			try
			{
				Deliver(Eml("Sam <" + stranger + ">", "crm@localhost.test", "Hello", "Who are you?"));
				Deliver(Eml(email, "crm@localhost.test", "Out of office", "I am away", extraHeaders: "Auto-Submitted: auto-replied\n"));
				// The body has new text, a blank line, a 'wrote:' line and a quoted line; the note
				// must keep the first part and drop the quoted line.
				Deliver(Eml("Kim <" + email + ">", "crm@localhost.test", subject, "Please send 3 units.\n\nOn Monday you wrote:\n> our price list", "order.txt", "3 units"));
				Deliver(Eml(office, "crm@localhost.test", "Invoice", "Our invoice is attached."));

				// Uses the default 120-second limit, since the first note may have to wait for the
				// checker's next poll.
				object noteId = Poll(() => Db.Scalar("SELECT CommentID FROM crmComments WHERE ContactID=@c AND CommentType=@t", ("c", contactId), ("t", IncomingEmail)));
				Assert.NotNull(noteId);
				string body = (string)Db.Scalar("SELECT Body FROM crmComments WHERE CommentID=@id", ("id", noteId));
				Assert.Contains("(email from " + email + ")", body);
				Assert.Contains(subject, body);
				Assert.Contains("Please send 3 units.", body);
				Assert.DoesNotContain("our price list", body);
				// The attachment travelled as base64; the stored bytes must decode back to the
				// original text.
				Assert.Equal("3 units", Encoding.UTF8.GetString((byte[])Db.Scalar("SELECT FileData FROM crmFileAttachments WHERE CommentID=@id AND FileName='order.txt'", ("id", noteId))));
				// The contact page must list the attachment by its file name.
				Assert.Contains("order.txt", b.Get("ContactView.aspx?ContactID=" + contactId).Html);
				// Only 10 seconds are allowed here, because the checker has already filed the
				// order note by this point.
				Assert.NotNull(Poll(() => Db.Scalar("SELECT CommentID FROM crmComments WHERE CompanyID=@c AND CommentType=@t AND Body LIKE '%Our invoice is attached.%'",
					("c", companyId), ("t", IncomingEmail)), 10));

				// POP3 took them all off the server; the auto-reply and the stranger's email (unknown senders not allowed) left nothing
				Assert.NotNull(Poll(() => MailboxCount() == 0 ? "" : null, 10));
				// Waits three more seconds before counting, so that a late second note, such as
				// one for the auto-reply, would still be seen.
				Thread.Sleep(3000);
				// Exactly one note for the contact: the auto-reply must not add a second.
				Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmComments WHERE ContactID=@c AND CommentType=@t", ("c", contactId), ("t", IncomingEmail))));
				// The stranger must not become a contact, because allowUnknown was false.
				Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmContacts WHERE Email=@e", ("e", stranger))));
			}
			finally
			{
				// Settings go back first, then anything not fetched is removed from the mailbox,
				// then the rows this test created.
				RestoreSettings(b, before);
				EmptyMailbox();
				DeleteContacts(email, stranger);
				Crm.DeleteCompany(companyId);
			}
		}

		/// <summary>
		/// Over IMAP with unknown senders allowed, a new sender's mail must create a lead in
		/// instance 0, named from the From display name and holding the mail as a note. A second
		/// mail is then timed against the first note to show the one-minute interval.
		/// </summary>
		[Fact]
		public void The_checker_makes_a_lead_of_an_unknown_sender_over_imap_at_the_set_interval()
		{
			var b = Browser.SignIn();
			string email = Address("nora", "newcustomer.test");
			EmptyMailbox();
			var before = SaveSettings(b, Incoming(imap: true, allowUnknown: true));
			try
			{
				Deliver(Eml("Nora Newman <" + email + ">", "crm@localhost.test", "Your products", "I am interested."));
				object id = Poll(() => Db.Scalar("SELECT ContactID FROM crmContacts WHERE Email=@e", ("e", email)));
				Assert.NotNull(id);
				int leadId = Convert.ToInt32(id);
				Assert.NotNull(Poll(() => Db.Scalar("SELECT CommentID FROM crmComments WHERE ContactID=@c AND CommentType=@t", ("c", leadId), ("t", IncomingEmail)), 10));
				// The moment the first note was seen marks a poll; the gap to the second note is
				// measured from here.
				var firstPoll = DateTime.Now;
				Assert.Equal(true, Db.Scalar("SELECT IsLead FROM crmContacts WHERE ContactID=@c", ("c", leadId)));
				// 'Nora Newman' in the From header splits into first name and last name.
				Assert.Equal("Nora", Db.Scalar("SELECT FirstName FROM crmContacts WHERE ContactID=@c", ("c", leadId)));
				Assert.Equal("Newman", Db.Scalar("SELECT LastName FROM crmContacts WHERE ContactID=@c", ("c", leadId)));
				Assert.Equal(0, Db.Scalar("SELECT InstanceID FROM crmContacts WHERE ContactID=@c", ("c", leadId)));
				Assert.Contains("I am interested.", b.Get("ContactView.aspx?ContactID=" + leadId).Html);

				// the interval is one minute: the next email waits for the poll after next of the 30-second timer
				Deliver(Eml(email, "crm@localhost.test", "Again", "Any news?"));
				Assert.NotNull(Poll(() => Db.Scalar("SELECT CommentID FROM crmComments WHERE ContactID=@c AND Body LIKE '%Any news?%'", ("c", leadId))));
				// Example: if the first note is seen just after a poll, the timer ticks about 30
				// and 60 seconds later, and only the 60-second tick is a full interval on, so the
				// gap lands near 60, inside 50 to 75.
				Assert.InRange((DateTime.Now - firstPoll).TotalSeconds, 50, 75);
				// The second mail from the same address must be filed on the existing lead, not
				// make another contact.
				Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmContacts WHERE Email=@e AND ContactID<>@c", ("e", email), ("c", leadId))));
			}
			finally
			{
				RestoreSettings(b, before);
				EmptyMailbox();
				DeleteContacts(email);
			}
		}

		/// <summary>
		/// With a second instance present, one central mailbox is read and each mail must be filed
		/// in the instance whose FromAddress it was sent to. That address can appear in the To
		/// header or only in a Delivered-To header; a mail addressed to neither must create
		/// nothing.
		/// </summary>
		[Fact]
		public void With_a_second_instance_the_central_mailbox_files_each_email_in_its_instance()
		{
			var b = Browser.SignIn();
			// Whole seconds from the tick count, kept to six digits by modulo 1,000,000, plus
			// 1000, so the id falls between 1000 and 1000999; a second count ending in 345678
			// gives 346678.
			int instanceId = 1000 + (int)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond % 1000000);
			string name = "second" + instanceId, address = "sales@" + name + ".test";
			string byTo = Address("tom", "customer.test"), byHeader = Address("hal", "customer.test"), nowhere = Address("nick", "customer.test");
			// the settings row goes in first: the site would make a default one for an instance found without one
			Db.Exec("INSERT INTO crmSettings (InstanceID, AutoLoginSharedSecret, FromAddress, MailCheckerAllowUnregisteredContacts) VALUES (@id, @s, @a, 1)",
				("id", instanceId), ("s", Guid.NewGuid().ToString("N").Substring(0, 14)), ("a", address));
			Db.Exec("INSERT INTO crmInstances (InstanceID, Name, IsTrial, ExpirationDate) VALUES (@id, @n, 1, DATE_ADD(NOW(), INTERVAL 30 DAY))", ("id", instanceId), ("n", name));
			EmptyMailbox();
			// instance 0 does not poll; saving restarts the checker, which counts the instances again
			var before = SaveSettings(b, ("cbMailCheckerEnabled", null));
			try
			{
				// One mail addressed straight to the instance's address, one that reaches it only
				// through Delivered-To while To names a list, and one for neither.
				Deliver(Eml("Tom Tolliver <" + byTo + ">", address, "Quote", "A quote, please."));
				Deliver(Eml("Hal Hughes <" + byHeader + ">", "list@elsewhere.test", "Forwarded", "Via a list.", extraHeaders: "Delivered-To: " + address + "\n"));
				Deliver(Eml("Nick Nobody <" + nowhere + ">", "someone@elsewhere.test", "Lost", "Whose am I?"));

				// Both routed senders must become leads in the new instance, each with an
				// incoming-email note carrying that instance id.
				foreach (string sender in new[] { byTo, byHeader })
				{
					object id = Poll(() => Db.Scalar("SELECT ContactID FROM crmContacts WHERE Email=@e", ("e", sender)));
					Assert.NotNull(id);
					Assert.Equal(instanceId, Db.Scalar("SELECT InstanceID FROM crmContacts WHERE ContactID=@c", ("c", id)));
					Assert.Equal(true, Db.Scalar("SELECT IsLead FROM crmContacts WHERE ContactID=@c", ("c", id)));
					Assert.NotNull(Poll(() => Db.Scalar("SELECT CommentID FROM crmComments WHERE ContactID=@c AND CommentType=@t AND InstanceID=@i",
						("c", id), ("t", IncomingEmail), ("i", instanceId)), 10));
				}
				// Once the mailbox is empty and three more seconds have passed, the unaddressed
				// sender must still have no contact.
				Assert.NotNull(Poll(() => MailboxCount() == 0 ? "" : null, 10));
				Thread.Sleep(3000);
				Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmContacts WHERE Email=@e", ("e", nowhere))));
			}
			finally
			{
				// Attachments go first, while the comments that link them still exist; then the
				// rows are removed by InstanceID, with crmInstances last.
				Db.Exec("DELETE FROM crmFileAttachments WHERE CommentID IN (SELECT CommentID FROM crmComments WHERE InstanceID=@id)", ("id", instanceId));
				foreach (var t in new[] { "crmComments", "crmContacts", "crmSettings", "crmInstances" })
					Db.Exec("DELETE FROM " + t + " WHERE InstanceID=@id", ("id", instanceId));
				// restarts the checker again, now with the one instance
				RestoreSettings(b, before);
				EmptyMailbox();
			}
		}

		/// <summary>
		/// PushEmail takes a raw message plus the shared secret from crmSettings. A secret with one
		/// extra character is refused and files nothing. The right secret returns OK and files the
		/// note and its attachment before the reply, so the rows are checked at once without Poll.
		/// </summary>
		[Fact]
		public void PushEmail_with_the_shared_secret_files_a_raw_email_and_refuses_a_wrong_secret()
		{
			string email = Address("pia", "pushed.test"), subject = Browser.Unique("Pushed");
			Crm.InsertContact("Pia", Browser.Unique("Push"), email: email);
			int contactId = Convert.ToInt32(Db.Scalar("SELECT ContactID FROM crmContacts WHERE Email=@e", ("e", email)));
			// A new browser that is not put through SignIn; the web service is reached with the
			// secret alone.
			var b = new Browser();
			b.Get("Login.aspx"); // the site makes the settings row, with its secret, on first use
			string secret = (string)Db.Scalar("SELECT AutoLoginSharedSecret FROM crmSettings WHERE InstanceID=0");
			string eml = Eml("Pia <" + email + ">", "crm@localhost.test", subject, "Pushed in from outside.", "spec.txt", "the spec");
			try
			{
				// Form builds the url-encoded body, so the message's newlines and symbols reach
				// the service intact.
				string r = b.Raw("POST", "webservice.asmx/PushEmail", Form(("sharedSecret", secret + "x"), ("message", eml)), "application/x-www-form-urlencoded");
				Assert.Contains("Auth failed", r);
				Assert.Null(Db.Scalar("SELECT CommentID FROM crmComments WHERE ContactID=@c AND CommentType=@t", ("c", contactId), ("t", IncomingEmail)));

				r = b.Raw("POST", "webservice.asmx/PushEmail", Form(("sharedSecret", secret), ("message", eml)), "application/x-www-form-urlencoded");
				Assert.Equal("OK", r.Trim());
				object noteId = Db.Scalar("SELECT CommentID FROM crmComments WHERE ContactID=@c AND CommentType=@t", ("c", contactId), ("t", IncomingEmail));
				Assert.NotNull(noteId);
				Assert.Contains(subject, (string)Db.Scalar("SELECT Body FROM crmComments WHERE CommentID=@id", ("id", noteId)));
				Assert.Equal("the spec", Encoding.UTF8.GetString((byte[])Db.Scalar("SELECT FileData FROM crmFileAttachments WHERE CommentID=@id AND FileName='spec.txt'", ("id", noteId))));
			}
			finally { DeleteContacts(email); }
		}

		/// <summary>
		/// The SMTP test button sends with the Outgoing values to the hidden test address: the page
		/// must confirm it and the sink must receive a mail with subject test. The same form with
		/// the closed port must show the send error instead.
		/// </summary>
		[Fact]
		public void The_smtp_test_button_sends_a_test_mail_and_shows_the_error_of_a_closed_port()
		{
			var b = Browser.SignIn();
			var before = b.Get("AdminSettings.aspx");
			string to = Address("smtptest", "localhost.test");
			try
			{
				// The test address goes in a hidden field added after the prefixed Outgoing
				// fields.
				var p = b.Submit(before, P + "btnTestSMTP", Fields(Outgoing).Append((P + "hiddenTestEmail", to)).ToArray());
				Assert.Contains("Email sent successfully!", p.Html);
				string mail = WaitForMail(to);
				Assert.NotNull(mail);
				Assert.Contains("Subject: test", mail);

				// A fresh page is fetched for the second submission, and the closed port is
				// appended after the port already in Outgoing.
				p = b.Submit(b.Get("AdminSettings.aspx"), P + "btnTestSMTP", Fields(Outgoing).Append((P + "tbSMTPPort", ClosedPort.ToString())).Append((P + "hiddenTestEmail", to)).ToArray());
				Assert.Contains("ERROR sending email", p.Html);
				Assert.DoesNotContain("Email sent successfully!", p.Html);
			}
			finally { RestoreSettings(b, before); } // the test button leaves its values in the cached settings
		}

		/// <summary>
		/// The incoming test button is tried for POP3 and then IMAP against the same fetched page,
		/// and once more over POP3 with the closed port, which must report the connection error.
		/// Nothing is saved, so nothing is restored.
		/// </summary>
		[Fact]
		public void The_incoming_mail_test_button_connects_over_pop3_and_imap_and_shows_the_error_of_a_closed_port()
		{
			var b = Browser.SignIn();
			var p = b.Get("AdminSettings.aspx");
			foreach (bool imap in new[] { false, true })
			{
				var r = b.Submit(p, P + "btnTestPOP", Fields(Incoming(imap, false)).ToArray());
				Assert.Contains("Success!", r.Html);
			}
			var closed = b.Submit(p, P + "btnTestPOP", Fields(Incoming(false, false)).Append((P + "tbPOPPort", ClosedPort.ToString())).ToArray());
			Assert.Contains("ERROR connecting to POP server", closed.Html);
			Assert.DoesNotContain("Success!", closed.Html);
		}

		/// <summary>
		/// With Outgoing saved, a note posted with cbSendToEntity checked on a company that has an
		/// email must be mailed to that address with the note's subject and text. Meanwhile the
		/// page must confirm the copy.
		/// </summary>
		[Fact]
		public void A_note_with_send_a_copy_is_mailed_to_the_company()
		{
			var b = Browser.SignIn();
			var before = SaveSettings(b, Outgoing);
			string email = Address("office", "copyco.test"), subject = Browser.Unique("Minutes"), name = Browser.Unique("Copyco");
			int companyId = Crm.NewCompany(b, name, ("tbEmail", email));
			try
			{
				var p = b.Get("CompanyView.aspx?CompanyID=" + companyId);
				Assert.Contains("Send a copy of this note", p.Html);
				string note = p.Name("tbNewComment");
				// The checkbox name is built from the note box's name, so both carry the same
				// control prefix on the page.
				p = b.Submit(p, p.Name("btnAddCommentNoAttach"), (note, "We agreed on the delivery date."),
					(note.Replace("tbNewComment", "cbSendToEntity"), "on"), (p.Name("tbSubject"), subject));
				Assert.Contains("a copy of this note has been sent to", p.Html);

				string mail = WaitForMail(email);
				Assert.NotNull(mail);
				Assert.Contains("Subject: " + subject, mail);
				Assert.Contains("We agreed on the delivery date.", mail);
				// The confirmation text belongs on the page only, not in the mailed copy.
				Assert.DoesNotContain("a copy of this note has been sent", mail);
			}
			finally
			{
				Crm.DeleteCompany(companyId);
				RestoreSettings(b, before);
			}
		}

		/// <summary>
		/// A user subscribed to a company must get a 'CRM-update' mail naming the company, with the
		/// note's text stripped of BBCode and a link back to the company page. The author,
		/// subscribed as well, must get none.
		/// </summary>
		[Fact]
		public void Subscribers_of_a_company_get_a_crm_update_mail_for_a_new_note()
		{
			var b = Browser.SignIn();
			var before = SaveSettings(b, Outgoing);
			string name = Browser.Unique("Watched"), user = Browser.Unique("watcher").Replace(" ", ""), email = Address("watcher", "users.test");
			int companyId = Crm.NewCompany(b, name);
			// A user of instance 0 with a known address, inserted directly so the mail can be
			// awaited by that address.
			Db.Exec("INSERT INTO crmUsers (InstanceID, UserName, Email, Password) VALUES (0, @u, @e, MD5('x'))", ("u", user), ("e", email));
			int userId = Convert.ToInt32(Db.Scalar("SELECT UserID FROM crmUsers WHERE UserName=@u", ("u", user)));
			Db.Exec("INSERT INTO crmCompanySubscribers (UserID, CompanyID) VALUES (@u, @c)", ("u", userId), ("c", companyId));
			// the author subscribes too, and is not told of his own note
			Db.Exec("INSERT INTO crmCompanySubscribers (UserID, CompanyID) VALUES (@u, @c)", ("u", Crm.AdminId), ("c", companyId));
			try
			{
				var p = b.Get("CompanyView.aspx?CompanyID=" + companyId);
				// The company page must already list the new subscriber.
				Assert.Contains(user, p.Html);
				b.Submit(p, p.Name("btnAddCommentNoAttach"), (p.Name("tbNewComment"), "[b]Called[/b] about the invoice."));

				string mail = WaitForMail(email);
				Assert.NotNull(mail);
				Assert.Contains("Subject: CRM-update: " + name, mail);
				Assert.Contains("Called about the invoice.", mail); // the BBCode stripped
				Assert.Contains("CompanyView.aspx?CompanyID=" + companyId, mail);
				// Gives any mail to the author time to reach the sink before asserting that none
				// for this company went to admin@localhost, matched on the same recipient header
				// WaitForMail uses.
				System.Threading.Thread.Sleep(2000);
				Assert.DoesNotContain(MailSink.Messages(), m => m.Contains("X-Rcpt-Args: <admin@localhost>") && m.Contains("CRM-update: " + name));
			}
			finally
			{
				// Subscriptions go before the user and the company they refer to.
				Db.Exec("DELETE FROM crmCompanySubscribers WHERE CompanyID=@c", ("c", companyId));
				Db.Exec("DELETE FROM crmUsers WHERE UserID=@u", ("u", userId));
				Crm.DeleteCompany(companyId);
				RestoreSettings(b, before);
			}
		}

		#region helpers
		// nothing listens here on loopback
		const int ClosedPort = 1109;

		static string Address(string name, string domain)
		{
			return name + DateTime.Now.Ticks + "@" + domain;
		}

		/// <summary>
		/// Turns bare control ids into full form names by prefixing P, keeping each value as it is,
		/// null included.
		/// </summary>
		static (string, string)[] Fields((string id, string value)[] fields)
		{
			return fields.Select(f => (P + f.id, f.value)).ToArray();
		}

		// Saves the settings page with the given fields changed (null unchecks a box); returns the page as it was
		// before.
		static WebPage SaveSettings(Browser b, params (string id, string value)[] fields)
		{
			// The page is fetched first, so its fields can both be posted with the changes and
			// handed back for RestoreSettings.
			var before = b.Get("AdminSettings.aspx");
			var p = b.Submit(before, P + "btnSave", Fields(fields));
			// The save must come back with status 200 and no server error page, or the test stops
			// before any mail is delivered.
			Assert.Equal(200, p.Status);
			Assert.DoesNotContain("Server Error", p.Html);
			return before;
		}

		// Saves the settings page with every field as it was before.
		static void RestoreSettings(Browser b, WebPage before)
		{
			var p = b.Get("AdminSettings.aspx");
			// Takes every field name from both the current and the saved page. It skips names that
			// begin with two underscores, which are the page's own hidden state, and sends each
			// remaining name with its saved value. A name missing from the saved page is sent as
			// null, which unchecks a box that was checked since.
			var fields = p.Form.Keys.Concat(before.Form.Keys).Distinct().Where(k => !k.StartsWith("__"))
				.Select(k => (k, before.Form.TryGetValue(k, out var v) ? v : null)).ToArray();
			b.Submit(p, P + "btnSave", fields);
		}

		static string Form(params (string name, string value)[] fields)
		{
			// Each name and value is percent-encoded with Uri.EscapeDataString and the pairs are
			// joined with '&'; ("a b", "x&y") gives a%20b=x%26y.
			return string.Join("&", fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(f.value)));
		}

		/// <summary>
		/// Builds a message with LF line endings: From, To, Subject, an RFC 1123 Date, a fresh
		/// Message-ID, then extraHeaders, which must end in a newline. Without a file the message
		/// is one UTF-8 text part. With a file it is multipart/mixed on boundary b1, with the body
		/// part first and the file text base64-encoded as an attachment.
		/// </summary>
		static string Eml(string from, string to, string subject, string body, string fileName = null, string fileText = null, string extraHeaders = "")
		{
			var sb = new StringBuilder();
			sb.Append("From: " + from + "\nTo: " + to + "\nSubject: " + subject + "\nDate: " + DateTime.UtcNow.ToString("r") +
				"\nMessage-ID: <" + Guid.NewGuid().ToString("N") + "@test>\n" + extraHeaders + "MIME-Version: 1.0\n");
			if (fileName == null)
				return sb.Append("Content-Type: text/plain; charset=utf-8\n\n" + body + "\n").ToString();
			return sb.Append("Content-Type: multipart/mixed; boundary=\"b1\"\n\n--b1\nContent-Type: text/plain; charset=utf-8\n\n" + body +
				"\n--b1\nContent-Type: text/plain; name=\"" + fileName + "\"\nContent-Disposition: attachment; filename=\"" + fileName +
				"\"\nContent-Transfer-Encoding: base64\n\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes(fileText)) + "\n--b1--\n").ToString();
		}

		// Puts a message into the mailbox as a mail server would: written in tmp/, moved to new/, owned by
		// dovecot's user.
		static void Deliver(string eml)
		{
			foreach (var d in new[] { "tmp", "new", "cur" })
				Directory.CreateDirectory(Path.Combine(Maildir, d));
			// Ticks plus a GUID, so two deliveries within the same tick still get different names.
			string file = DateTime.UtcNow.Ticks + "." + Guid.NewGuid().ToString("N") + ".test";
			File.WriteAllText(Path.Combine(Maildir, "tmp", file), eml);
			// The whole mail root is handed to the mail server's user, and chown is awaited,
			// before the move, so the file is already readable once it shows in new/.
			using (var chown = Process.Start(new ProcessStartInfo("chown", "-R dovenull:dovenull \"" + MailRoot + "\"") { UseShellExecute = false }))
				chown.WaitForExit();
			// Moving from tmp/ to new/ makes the complete message appear in one step.
			File.Move(Path.Combine(Maildir, "tmp", file), Path.Combine(Maildir, "new", file));
		}

		static int MailboxCount()
		{
			// Counts the files in new/ and cur/; a missing folder counts as zero and tmp/ is not
			// counted.
			return new[] { "new", "cur" }.Select(d => Path.Combine(Maildir, d)).Where(Directory.Exists).Sum(d => Directory.GetFiles(d).Length);
		}

		static void EmptyMailbox()
		{
			// Deletes the files in new/ and cur/ only, skipping folders that do not exist.
			foreach (var d in new[] { "new", "cur" }.Select(d => Path.Combine(Maildir, d)).Where(Directory.Exists))
				foreach (var f in Directory.GetFiles(d))
					File.Delete(f);
		}

		// Asks every second until the answer is not null, for at most the given seconds.
		static object Poll(Func<object> ask, int seconds = 120)
		{
			// With seconds = 10, ask runs about once a second; once more than 10 seconds have
			// passed, its last answer is returned even if null, which is why callers assert
			// NotNull on the result.
			var end = DateTime.Now.AddSeconds(seconds);
			for (; ; )
			{
				object o = ask();
				if (o != null || DateTime.Now > end)
					return o;
				Thread.Sleep(1000);
			}
		}

		// The first mail the sink kept for the recipient, with its base64 parts decoded after it; null after 20
		// seconds.
		static string WaitForMail(string recipient)
		{
			string raw = MailSink.WaitFor("X-Rcpt-Args: <" + recipient + ">");
			if (raw == null)
				return null;
			var sb = new StringBuilder(raw);
			// Finds blocks that follow a blank line and consist only of lines of base64
			// characters, such as an encoded attachment or body.
			foreach (Match m in Regex.Matches(raw, @"\n\r?\n((?:[A-Za-z0-9+/=]+\r?\n)+)"))
			{
				// Whitespace is removed before decoding. A block that is not valid base64 throws
				// FormatException and is skipped. Decoded text is appended after the raw mail, so
				// assertions can find both forms.
				try { sb.Append("\n").Append(Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(m.Groups[1].Value, @"\s", "")))); }
				catch (FormatException) { }
			}
			return sb.ToString();
		}

		// Removes the contacts and leads with these addresses, their notes and the notes' files.
		static void DeleteContacts(params string[] emails)
		{
			foreach (string email in emails)
			{
				// Attachments of these contacts' notes go first, while the notes still link them.
				Db.Exec("DELETE FROM crmFileAttachments WHERE CommentID IN (SELECT CommentID FROM crmComments WHERE ContactID IN (SELECT ContactID FROM crmContacts WHERE Email=@e))", ("e", email));
				// Deletes one contact at a time until none has the address, so several contacts or
				// leads sharing it are all removed; 'is object id' holds only for a non-null
				// result.
				while (Db.Scalar("SELECT ContactID FROM crmContacts WHERE Email=@e", ("e", email)) is object id)
					Crm.DeleteContact(Convert.ToInt32(id));
			}
		}
		#endregion
	}
}

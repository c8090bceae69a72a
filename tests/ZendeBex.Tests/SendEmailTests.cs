/*
 * Points the site's mail settings at a local SMTP port, then sends an email from a company page.
 * The company's own address and one added contact are the recipients, and a small text file is
 * attached. The test reads both messages back through MailSink and deletes the company and contact
 * afterwards.
 */
using System;
using System.Text;
using Xunit;

namespace ZendeBex.Tests
{
	public class SendEmailTests
	{
		const string P = "ctl00$ContentPlaceHolder1$";

		[Fact]
		public void An_email_goes_to_a_company_and_a_contact_with_an_attachment()
		{
			var b = Browser.SignIn();
			var settings = b.Get("AdminSettings.aspx");
			b.Submit(settings, P + "btnSave", (P + "tbFrom", "crm@localhost.test"), (P + "tbSMTPServer", "127.0.0.1"), (P + "tbSMTPPort", "2525"));

			string subject = Browser.Unique("Offer");
			int companyId = 0, contactId = 0;
			try
			{
				companyId = Crm.NewCompany(b, Browser.Unique("Mailco"), ("tbEmail", "office@mailco.test"));
				contactId = Crm.InsertContact("Mia", Browser.Unique("Mail"), email: "mia@mailco.test");
				var p = b.Get("SendEmail.aspx?CompanyID=" + companyId);
				Assert.Contains("CompanyView.aspx?CompanyID=" + companyId, p.Html);
				// Adding the contact posts back the same page, which must then list the contact as
				// a recipient.
				p = b.Submit(p, P + "btnAdd", ("inputAddContact", contactId.ToString()));
				Assert.Contains("ContactView.aspx?ContactID=" + contactId, p.Html);

				// Clearing first means the messages waited for below come only from this send.
				MailSink.Clear();
				p = b.Upload(p, P + "btnSend", P + "fileUpload", "offer.txt", Encoding.UTF8.GetBytes("the offer"),
					(P + "tbSubj", subject), (P + "tbBody", "Dear customer"));
				// After sending, the browser ends up on the company's view page.
				Assert.Contains("CompanyView.aspx?CompanyID=" + companyId, p.Url);
				Assert.Contains("sent email to company", p.Html);

				foreach (var to in new[] { "office@mailco.test", "mia@mailco.test" })
				{
					string mail = MailSink.WaitFor(to);
					Assert.NotNull(mail);
					Assert.Contains(subject, mail);
					Assert.Contains("offer.txt", mail);
					// The attachment is checked by its Base64 text, which is how its bytes appear
					// inside the MIME message.
					Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("the offer")), mail);
				}
			}
			finally { Crm.DeleteContact(contactId); Crm.DeleteCompany(companyId); }
		}
	}
}

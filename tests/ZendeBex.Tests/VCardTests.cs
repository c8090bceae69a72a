/*
 * An end-to-end test that seeds a company and a linked contact directly in the database and signs
 * in through the browser helper. It checks that each view page links to its vCard download, then
 * fetches both cards and matches whole CRLF-delimited lines. Seeded rows are removed in a finally
 * block even when an assertion fails.
 */
using System;
using Xunit;

namespace ZendeBex.Tests
{
	public class VCardTests
	{
		/// <summary>
		/// Removes view-history rows before the contact and company rows themselves, and the
		/// contact before the company.
		/// </summary>
		static void DeleteAll(int companyId, int contactId)
		{
			foreach (var t in new[] { "crmContactViewHistory", "crmContacts" })
				Db.Exec("DELETE FROM " + t + " WHERE ContactID=@id", ("id", contactId));
			foreach (var t in new[] { "crmCompanyViewHistory", "crmCompanies" })
				Db.Exec("DELETE FROM " + t + " WHERE CompanyID=@id", ("id", companyId));
		}

		[Fact]
		public void A_contacts_and_a_companys_vCard_carry_their_details()
		{
			var b = Browser.SignIn();
			string company = Browser.Unique("Smith; Sons, Ltd");
			Db.Exec(@"INSERT INTO crmCompanies (InstanceID, Name, Email, Website, Phone, MobilePhone, Address1, Address2, City, StateRegion, Country, PostalCode)
				VALUES (0, @n, 'office@smith.test', 'http://smith.test/?a=1;b=2', '+1 555 0100', '+1 555 0101', '12 Main St', 'Suite 4', 'Springfield', 'IL', 'USA', '62701')",
				("n", company));
			// Takes the highest ID as the ID of the row just inserted.
			int companyId = Convert.ToInt32(Db.Scalar("SELECT MAX(CompanyID) FROM crmCompanies"));
			string lastName = Browser.Unique("Doe");
			Db.Exec(@"INSERT INTO crmContacts (InstanceID, CompanyID, FirstName, LastName, Title, Email, Phone, MobilePhone, Address1, City, Country, PostalCode, IsLead)
				VALUES (0, @c, 'Jane', @l, 'CTO', 'jane@smith.test', '555-0200', '555-0201', '1 Elm Rd', 'Paris', 'France', '75001', 0)",
				("c", companyId), ("l", lastName));
			int contactId = Convert.ToInt32(Db.Scalar("SELECT MAX(ContactID) FROM crmContacts"));
			// vCard text values escape ';' and ',' with a backslash, so "Smith; Sons, Ltd" plus
			// its unique suffix becomes "Smith\; Sons\, Ltd..." in ORG and the company FN.
			string org = company.Replace(";", "\\;").Replace(",", "\\,");
			try
			{
				Assert.Contains("GetVCard.ashx?ContactID=" + contactId, b.Get("ContactView.aspx?ContactID=" + contactId).Html);
				string card = b.Get("GetVCard.ashx?ContactID=" + contactId).Html;
				Assert.StartsWith("BEGIN:VCARD\r\nVERSION:3.0\r\n", card);
				// N lists family;given;additional;prefix;suffix, so the three empty trailing parts
				// still keep their separators.
				Assert.Contains("\r\nN:" + lastName + ";Jane;;;\r\n", card);
				Assert.Contains("\r\nFN:Jane " + lastName + "\r\n", card);
				Assert.Contains("\r\nORG:" + org + "\r\n", card);
				Assert.Contains("\r\nTITLE:CTO\r\n", card);
				// ADR lists PO box;extended;street;city;region;postal code;country, and the
				// contact has no region, so that part is empty.
				Assert.Contains("\r\nADR;TYPE=WORK:;;1 Elm Rd;Paris;;75001;France\r\n", card);
				Assert.Contains("\r\nTEL;TYPE=VOICE,PREF:555-0200\r\n", card);
				Assert.Contains("\r\nTEL;TYPE=CELL:555-0201\r\n", card);
				Assert.Contains("\r\nEMAIL;TYPE=INTERNET,PREF:jane@smith.test\r\n", card);
				Assert.EndsWith("\r\nEND:VCARD\r\n", card);

				Assert.Contains("GetVCard.ashx?CompanyID=" + companyId, b.Get("CompanyView.aspx?CompanyID=" + companyId).Html);
				card = b.Get("GetVCard.ashx?CompanyID=" + companyId).Html;
				Assert.Contains("\r\nFN:" + org + "\r\n", card);
				Assert.Contains("\r\nORG:" + org + "\r\n", card);
				// Address1 and Address2 are joined with a space into the single street part.
				Assert.Contains("\r\nADR;TYPE=WORK:;;12 Main St Suite 4;Springfield;IL;62701;USA\r\n", card);
				Assert.Contains("\r\nTEL;TYPE=VOICE,PREF:+1 555 0100\r\n", card);
				Assert.Contains("\r\nTEL;TYPE=CELL:+1 555 0101\r\n", card);
				Assert.Contains("\r\nEMAIL;TYPE=INTERNET,PREF:office@smith.test\r\n", card);
				// Unlike ORG, the URL is expected unescaped, so its ';' stays as is.
				Assert.Contains("\r\nURL;TYPE=WORK:http://smith.test/?a=1;b=2\r\n", card);
			}
			finally { DeleteAll(companyId, contactId); }
		}
	}
}

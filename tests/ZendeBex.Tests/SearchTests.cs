/*
 * Tests the search page. A free-text query can be passed in the URL or posted through the form.
 * Custom-field filters are built from one input per field, with From/To inputs for a date field.
 * The entities and the custom-field values are created directly or through Crm helpers. Each test
 * then checks which view links appear in the result HTML, and the finally block deletes what was
 * created.
 */
using Xunit;

namespace ZendeBex.Tests
{
	public class SearchTests
	{
		/// <summary>
		/// Name prefix that ASP.NET gives to server controls inside the master page's content
		/// placeholder; posted field names must carry it.
		/// </summary>
		const string P = "ctl00$ContentPlaceHolder1$";

		[Fact]
		public void Search_by_text_finds_companies_and_contacts()
		{
			var b = Browser.SignIn();
			// Spaces and dashes are stripped so the search term is a single unbroken word.
			string word = "Qz" + Browser.Unique("").Trim().Replace("-", "").Replace(" ", "");
			int companyId = 0, contactId = 0, otherId = 0;
			try
			{
				companyId = Crm.NewCompany(b, "Co " + word);
				contactId = Crm.InsertContact("Max", "Mu" + word);
				otherId = Crm.InsertContact("Other", Browser.Unique("Person"));
				var p = b.Get("Search.aspx?q=" + word.ToLower()); // matched without regard to case
				Assert.Contains("CompanyView.aspx?CompanyID=" + companyId, p.Html);
				Assert.Contains("ContactView.aspx?ContactID=" + contactId, p.Html);
				// The closing quote makes the match exact, so ContactID=12 is not found inside
				// ContactID=123.
				Assert.DoesNotContain("ContactID=" + otherId + "\"", p.Html);

				// "Mu" plus the word occurs only in the contact's last name, not in the company
				// name "Co " plus the word, so only the contact may come back.
				p = b.Submit(b.Get("Search.aspx"), P + "btnSearch", (P + "tbSearch", "Mu" + word));
				Assert.Contains("ContactView.aspx?ContactID=" + contactId, p.Html);
				Assert.DoesNotContain("CompanyView.aspx?CompanyID=" + companyId + "\"", p.Html);
			}
			finally { Crm.DeleteContact(contactId); Crm.DeleteContact(otherId); Crm.DeleteCompany(companyId); }
		}

		[Fact]
		public void Search_by_custom_field_filters()
		{
			var b = Browser.SignIn();
			int hit = 0, miss = 0, contact = 0, textField = 0, dateField = 0;
			string sector = Browser.Unique("energy");
			// Writes a custom-field value row directly. The table and key names are concatenated
			// into the SQL, and only the literals below are passed.
			void Set(string table, string key, int id, int field, string value) =>
				Db.Exec("INSERT INTO " + table + " (" + key + ", FieldID, Value) VALUES (@id, @f, @v)", ("id", id), ("f", field), ("v", value));
			try
			{
				// the entities first: saving one through the site stores a value for every field that exists
				hit = Crm.NewCompany(b, Browser.Unique("Hit"));
				miss = Crm.NewCompany(b, Browser.Unique("Miss"));
				contact = Crm.InsertContact("Cf", Browser.Unique("Contact"));
				textField = Crm.InsertCustomField(Browser.Unique("Sector"), companies: true, contacts: true);
				// The type 2 field is the one the page gives From/To range inputs, as checked
				// below.
				dateField = Crm.InsertCustomField(Browser.Unique("Signed"), companies: true, contacts: true, type: 2);
				Set("crmCustomFieldCompanyValues", "CompanyID", hit, textField, sector);
				// Both companies share the sector text but differ in date: the hit is dated in
				// 2024 and the miss in 2023.
				Set("crmCustomFieldCompanyValues", "CompanyID", hit, dateField, "2024-05-01");
				Set("crmCustomFieldCompanyValues", "CompanyID", miss, textField, sector);
				Set("crmCustomFieldCompanyValues", "CompanyID", miss, dateField, "2023-05-01");
				Set("crmCustomFieldContactValues", "ContactID", contact, textField, sector);

				var p = b.Get("Search.aspx");
				Assert.Contains("CustomFieldValueFrom" + dateField, p.Html);
				// With the text filter alone, all three entities match.
				p = b.Submit(p, P + "btnSearch", ("CustomFieldValue" + textField, sector));
				Assert.Contains("CompanyID=" + hit + "\"", p.Html);
				Assert.Contains("CompanyID=" + miss + "\"", p.Html);
				Assert.Contains("ContactID=" + contact + "\"", p.Html);

				// Adding the 2024 range drops the miss, dated 2023, and the contact, which has no
				// date value.
				p = b.Submit(b.Get("Search.aspx"), P + "btnSearch", ("CustomFieldValue" + textField, sector),
					("CustomFieldValueFrom" + dateField, "2024-01-01"), ("CustomFieldValueTo" + dateField, "2024-12-31"));
				Assert.Contains("CompanyID=" + hit + "\"", p.Html);
				Assert.DoesNotContain("CompanyID=" + miss + "\"", p.Html);
				Assert.DoesNotContain("ContactID=" + contact + "\"", p.Html);
			}
			finally
			{
				Crm.DeleteCustomField(textField); Crm.DeleteCustomField(dateField);
				Crm.DeleteCompany(hit); Crm.DeleteCompany(miss); Crm.DeleteContact(contact);
			}
		}
	}
}

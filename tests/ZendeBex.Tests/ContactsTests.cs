using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeBex.Tests
{
	public class ContactsTests
	{
		const string P = "ctl00$ContentPlaceHolder1$";

		static int ContactByLastName(string lastName)
		{
			return Convert.ToInt32(Db.Scalar("SELECT MAX(ContactID) FROM crmContacts WHERE LastName=@n", ("n", lastName)) ?? 0);
		}

		static string CsvLine(Browser b, string query, string text)
		{
			// records end in a line break between two quotes; a field may hold line breaks of its own
			return Regex.Split(b.Raw("GET", "Contacts.aspx?CSV=1" + query), "(?<=\")\r\n(?=\")").Single(l => l.Contains(text));
		}

		[Fact]
		public void Create_and_edit_a_contact()
		{
			var b = Browser.SignIn();
			string company = Browser.Unique("Employer"), last = Browser.Unique("Miller"), tag = Browser.Unique("ct").ToLower().Replace(" ", "");
			int companyId = 0, fieldId = 0, id = 0;
			try
			{
				companyId = Crm.NewCompany(b, company);
				fieldId = Crm.InsertCustomField(Browser.Unique("Shoe size"), contacts: true);
				id = Crm.NewContact(b, "Anna", last, "ContactEdit.aspx?CompanyID=" + companyId, ("tbTitle", "Buyer"), ("tbEmail", "anna@acme.test"),
					("tbTags", tag), ("ddlAssignTo", Crm.AdminId.ToString()), ("CustomFieldValue" + fieldId, "38"));
				var view = b.Get("ContactView.aspx?ContactID=" + id);
				Assert.Contains("Anna " + last, view.Html);
				Assert.Contains("Buyer", view.Html);
				Assert.Contains("CompanyView.aspx?CompanyID=" + companyId, view.Html);
				Assert.Contains(tag, view.Html);
				Assert.Contains(">admin</a>", view.Html);
				Assert.Contains("<td>38</td>", view.Html);
				Assert.Equal(false, Db.Scalar("SELECT IsLead FROM crmContacts WHERE ContactID=@id", ("id", id)));

				var edit = b.Get("ContactEdit.aspx?ContactID=" + id);
				Assert.Equal(companyId.ToString(), edit.Form[P + "ddlCompany"]);
				Assert.Equal(tag, edit.Form[P + "tbTags$tbTags"]);
				Assert.Equal("38", edit.Form["CustomFieldValue" + fieldId]);
				var p = b.Submit(edit, P + "btnSubmit", (P + "tbCity", "Oslo"), (P + "ddlCompany", ""), (P + "ddlAssignTo", ""));
				Assert.Contains("ContactView.aspx?ContactID=" + id, p.Url);
				Assert.Equal("Oslo", Db.Scalar("SELECT City FROM crmContacts WHERE ContactID=@id", ("id", id)));
				Assert.Null(Db.Scalar("SELECT CompanyID FROM crmContacts WHERE ContactID=@id", ("id", id)));
				Assert.Null(Db.Scalar("SELECT AssignedToUserID FROM crmContacts WHERE ContactID=@id", ("id", id)));
			}
			finally { Crm.DeleteContact(id); Crm.DeleteCustomField(fieldId); Crm.DeleteCompany(companyId); }
		}

		[Fact]
		public void A_lead_is_created_given_a_status_and_converted()
		{
			var b = Browser.SignIn();
			string last = Browser.Unique("Lead");
			int id = Crm.NewContact(b, "Leo", last, "ContactEdit.aspx?Leads=1");
			try
			{
				Assert.Equal(true, Db.Scalar("SELECT IsLead FROM crmContacts WHERE ContactID=@id", ("id", id)));
				var p = b.Submit(b.Get("ContactEdit.aspx?ContactID=" + id), P + "btnSubmit", (P + "ddlLeadStatus", "3"));
				Assert.Contains("Contacted", p.Html);
				Assert.Equal(3, Convert.ToInt32(Db.Scalar("SELECT LeadStatus FROM crmContacts WHERE ContactID=@id", ("id", id))));

				p = b.PostBack(p, P + "btnConvert");
				Assert.Equal(false, Db.Scalar("SELECT IsLead FROM crmContacts WHERE ContactID=@id", ("id", id)));
				Assert.Contains("lead converted to contact", p.Html);
				Assert.DoesNotContain(P + "btnConvert", p.Html);
			}
			finally { Crm.DeleteContact(id); }
		}

		[Fact]
		public void A_photo_is_set()
		{
			var b = Browser.SignIn();
			int id = Crm.NewContact(b, "Pia", Browser.Unique("Photo"));
			try
			{
				var edit = b.Get("ContactEdit.aspx?ContactID=" + id);
				Assert.Contains("images/contact.gif", edit.Html);
				var p = b.Upload(edit, P + "btnUpload", P + "fileImage", "me.png", Crm.Png);
				Assert.Contains("AvatarImage.ashx?ContactID=" + id, p.Html);
				Assert.Equal("me.png", Db.Scalar("SELECT ImageFileName FROM crmContactImages WHERE ContactID=@id", ("id", id)));
			}
			finally { Crm.DeleteContact(id); }
		}

		[Fact]
		public void The_sixth_contact_is_refused_by_the_trial_cap()
		{
			var b = Browser.SignIn();
			var ids = new List<int>();
			string last = Browser.Unique("Sixth");
			try
			{
				while (Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmContacts")) < 5)
					ids.Add(Crm.InsertContact("Filler", Browser.Unique("F"), lead: ids.Count % 2 == 0));
				var p = b.Submit(b.Get("ContactEdit.aspx"), P + "btnSubmit", (P + "tbFirstName", "Six"), (P + "tbLastName", last));
				Assert.Contains("Only 5 contacts allowed in the trial version.", p.Html);
				Assert.Equal(5L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmContacts")));
			}
			finally { ids.ForEach(Crm.DeleteContact); }
		}

		[Fact]
		public void A_contact_is_printed()
		{
			var b = Browser.SignIn();
			string company = Browser.Unique("PrintCo");
			int companyId = 0, id = 0;
			try
			{
				companyId = Crm.NewCompany(b, company);
				id = Crm.NewContact(b, "Paul", Browser.Unique("Print"), "ContactEdit.aspx?CompanyID=" + companyId, ("tbEmail", "paul@acme.test"), ("tbTitle", "CTO"));
				var p = b.Get("ContactPrint.aspx?ContactID=" + id);
				Assert.Equal(200, p.Status);
				Assert.Contains("paul@acme.test", p.Html);
				Assert.Contains("CTO", p.Html);
				Assert.Contains(company, p.Html);
				Assert.DoesNotContain("menubar", p.Html);
			}
			finally { Crm.DeleteContact(id); Crm.DeleteCompany(companyId); }
		}

		[Fact]
		public void The_lists_keep_leads_apart_and_filter_by_tag_and_assigned_to_me()
		{
			var b = Browser.SignIn();
			string tag = Browser.Unique("cf").ToLower().Replace(" ", "");
			string tagged = Browser.Unique("Tagged"), plain = Browser.Unique("Plain"), lead = Browser.Unique("Lead");
			int idT = 0, idP = 0, idL = 0;
			try
			{
				idT = Crm.NewContact(b, "T", tagged, "ContactEdit.aspx", ("tbTags", tag), ("ddlAssignTo", Crm.AdminId.ToString()));
				idP = Crm.NewContact(b, "P", plain);
				idL = Crm.NewContact(b, "L", lead, "ContactEdit.aspx?Leads=1", ("tbTags", tag));
				var p = b.Get("Contacts.aspx");
				Assert.Contains(tagged, p.Html);
				Assert.Contains(plain, p.Html);
				Assert.DoesNotContain(lead, p.Html);
				p = b.Get("Contacts.aspx?Leads=1");
				Assert.Contains(lead, p.Html);
				Assert.DoesNotContain(tagged, p.Html);

				var tagId = Convert.ToInt32(Db.Scalar("SELECT TagID FROM crmTags WHERE Name=@n", ("n", tag)));
				p = b.Get("Contacts.aspx?Leads=0&TagID=" + tagId);
				Assert.Contains(tagged, p.Html);
				Assert.DoesNotContain(plain, p.Html);
				Assert.DoesNotContain(lead, p.Html);

				p = b.Get("Contacts.aspx?AssignedTo=" + Crm.AdminId + "&Leads=0");
				Assert.Contains(tagged, p.Html);
				Assert.DoesNotContain(plain, p.Html);
			}
			finally { Crm.DeleteContact(idT); Crm.DeleteContact(idP); Crm.DeleteContact(idL); }
		}

		[Fact]
		public void The_list_sorts_by_a_column_and_shows_the_chosen_columns()
		{
			var b = Browser.SignIn();
			string z = Browser.Unique("Zorn"), a = Browser.Unique("Abel");
			int idZ = 0, idA = 0;
			try
			{
				idZ = Crm.NewContact(b, "Z", z, "ContactEdit.aspx", ("tbCity", "Aachen"), ("tbPhone", "555-0199"));
				idA = Crm.NewContact(b, "A", a, "ContactEdit.aspx", ("tbCity", "Zurich"), ("tbPhone", "555-0198"));
				var p = b.Get("Contacts.aspx?sort=City");
				Assert.True(p.Html.IndexOf(z) < p.Html.IndexOf(a), "sorted by city");
				p = b.Get("Contacts.aspx?sort=-City");
				Assert.True(p.Html.IndexOf(a) < p.Html.IndexOf(z), "sorted by city, descending");

				Assert.DoesNotContain("555-0199", p.Html);
				b.Submit(b.Get("Contacts.aspx"), P + "btnSaveColumns", (P + "cbShowPhoneColumn", "on"));
				Assert.Contains("555-0199", b.Get("Contacts.aspx").Html);
			}
			finally
			{
				Db.Exec("DELETE FROM crmUserGridColumns WHERE UserID=@u", ("u", Crm.AdminId));
				Crm.DeleteContact(idZ); Crm.DeleteContact(idA);
			}
		}

		[Fact]
		public void Selected_contacts_are_deleted_in_bulk()
		{
			var b = Browser.SignIn();
			int id1 = 0, keep = 0;
			try
			{
				id1 = Crm.NewContact(b, "B", Browser.Unique("Bulk"));
				keep = Crm.NewContact(b, "K", Browser.Unique("Keep"));
				var p = b.Submit(b.Get("Contacts.aspx"), P + "btnDel", ("cbDel" + id1, "1"));
				Assert.Null(Db.Scalar("SELECT ContactID FROM crmContacts WHERE ContactID=@id", ("id", id1)));
				Assert.NotNull(Db.Scalar("SELECT ContactID FROM crmContacts WHERE ContactID=@id", ("id", keep)));
				Assert.Contains("ContactID=" + keep, p.Html);
			}
			finally { Crm.DeleteContact(id1); Crm.DeleteContact(keep); }
		}

		[Fact]
		public void Contacts_and_leads_are_exported_to_csv_and_imported_back()
		{
			var b = Browser.SignIn();
			string company = Browser.Unique("CsvCo"), last = Browser.Unique("Csv"), leadLast = Browser.Unique("CsvLead"), tag = Browser.Unique("x").ToLower().Replace(" ", "");
			int companyId = 0;
			try
			{
				companyId = Crm.NewCompany(b, company);
				Crm.NewContact(b, "Cleo", last, "ContactEdit.aspx?CompanyID=" + companyId, ("tbTitle", "Chef"), ("tbEmail", "cleo@acme.test"),
					("tbPhone", "1"), ("tbFax", "2"), ("tbMobilePhone", "3"), ("tbAddress1", "Main St 1, Floor 2"), ("tbCity", "Rome"), ("tbStateRegion", "RM"),
					("tbCountry", "Italy"), ("tbPostalCode", "00100"), ("tbComments", "Met \"twice\"\r\nCall back"), ("tbTags", tag));
				Crm.NewContact(b, "Lea", leadLast, "ContactEdit.aspx?Leads=1", ("tbEmail", "lea@acme.test"));
				string line = CsvLine(b, "", last);
				Assert.Equal("\"Cleo\",\"" + last + "\",\"Chef\",\"cleo@acme.test\",\"1\",\"2\",\"3\",\"Main St 1, Floor 2\",\"\",\"Rome\",\"RM\",\"Italy\",\"00100\",\"Met \"\"twice\"\"\r\nCall back\",\""
					+ company + "\",\"" + tag + "\"", line);
				string leadLine = CsvLine(b, "&Leads=1", leadLast);

				foreach (var n in new[] { last, leadLast })
					Crm.DeleteContact(ContactByLastName(n));
				var p = b.Upload(b.Get("ContactImportCSV.aspx"), P + "btnImport", P + "uploadCSV", "contacts.csv", Encoding.UTF8.GetBytes(line));
				Assert.EndsWith("Contacts.aspx", p.Url);
				p = b.Upload(b.Get("ContactImportCSV.aspx?Leads=1"), P + "btnImport", P + "uploadCSV", "leads.csv", Encoding.UTF8.GetBytes(leadLine));
				Assert.EndsWith("Contacts.aspx?Leads=1", p.Url);

				Assert.Equal(line, CsvLine(b, "", last));
				Assert.Equal(leadLine, CsvLine(b, "&Leads=1", leadLast));
			}
			finally
			{
				foreach (var n in new[] { last, leadLast })
					Crm.DeleteContact(ContactByLastName(n));
				Crm.DeleteCompany(companyId);
			}
		}

		[Fact]
		public void The_new_contact_form_hints_at_similar_names()
		{
			var b = Browser.SignIn();
			string last = Browser.Unique("Similar");
			int id = 0;
			try
			{
				id = Crm.InsertContact("Sam \"Jr\"", last);
				Assert.Contains("ajaxsearchsimilarcontacts.ashx", b.Get("ContactEdit.aspx").Html);
				string json = b.Raw("GET", "ajaxsearchsimilarcontacts.ashx?q=" + Uri.EscapeDataString(last));
				Assert.Contains("{\"FirstName\":\"Sam \\\"Jr\\\"\",\"LastName\":\"" + last + "\", \"id\":\"" + id + "\"}", json);
				Assert.Equal("[]", b.Raw("GET", "ajaxsearchsimilarcontacts.ashx?q=" + Uri.EscapeDataString("Nobody " + last)));
			}
			finally { Crm.DeleteContact(id); }
		}
	}
}

/*
 * Exercises the custom field admin pages and the custom field values on companies, contacts and
 * projects, through a signed-in Browser while Db reads and writes the tables directly. Each test
 * inserts the fields, options and records it needs, acts through the pages, then checks both the
 * returned HTML and the rows. Everything a test inserts is removed in its finally block, so a
 * failed assertion leaves no field behind for the next test.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeBex.Tests
{
	// adding a field is disabled in the trial, so the tests write their fields to the table
	public class CustomFieldsTests
	{
		/// <summary>
		/// Name prefix that controls inside the page's content placeholder post under; the custom
		/// field value inputs are posted without it.
		/// </summary>
		const string P = "ctl00$ContentPlaceHolder1$";

		/// <summary>
		/// Returns the new option's id by reading MAX(OptionID) after the insert, which is this
		/// row's id only while nothing else inserts options at the same moment.
		/// </summary>
		static int InsertOption(int fieldId, string value)
		{
			Db.Exec("INSERT INTO crmCustomFieldOptions (FieldID, OptionValue) VALUES (@f, @v)", ("f", fieldId), ("v", value));
			return Convert.ToInt32(Db.Scalar("SELECT MAX(OptionID) FROM crmCustomFieldOptions"));
		}

		/// <summary>
		/// Runs a scalar query and converts the result to int; used both for COUNT(*) checks and
		/// for reading back MAX ids.
		/// </summary>
		static int Count(string sql, params (string name, object value)[] args) => Convert.ToInt32(Db.Scalar(sql, args));

		[Fact]
		public void The_fields_are_listed()
		{
			var b = Browser.SignIn();
			string text = Browser.Unique("Sector"), list = Browser.Unique("Stage");
			// The assertions below tie type 1 to the "Text" label and type 3 to "Drop-down" and to
			// the value "3" in ddlType.
			int textId = Crm.InsertCustomField(text, true, true, 1), listId = Crm.InsertCustomField(list, false, true, 3, true);
			try
			{
				var p = b.Get("AdminCustomFields.aspx");
				Assert.Contains("AdminEditCustomField.aspx?FieldID=" + textId + "\">" + text + "</a>", p.Html);
				Assert.Contains("AdminCustomFieldOptions.aspx?FieldID=" + listId, p.Html);
				// Regex.Escape keeps the generated unique names literal; the trailing space after
				// "contacts" is part of the expected cell text.
				Assert.Matches(Regex.Escape(text) + "</a></td><td>Text</td><td>companies contacts </td>", p.Html);
				// The lazy .*? lets any text follow "Drop-down" inside the same cell.
				Assert.Matches(Regex.Escape(list) + "</a></td><td>Drop-down .*?</td><td>contacts projects</td>", p.Html);

				p = b.Get("AdminEditCustomField.aspx?FieldID=" + listId);
				Assert.Equal(list, p.Form[P + "tbName"]);
				Assert.Equal("3", p.Form[P + "ddlType"]);
			}
			finally { Crm.DeleteCustomField(textId); Crm.DeleteCustomField(listId); }
		}

		[Fact]
		public void A_drop_down_option_is_added()
		{
			var b = Browser.SignIn();
			int fieldId = Crm.InsertCustomField(Browser.Unique("Stage"), true, true, 3, true);
			string option = Browser.Unique("Won");
			try
			{
				var p = b.Submit(b.Get("AdminCustomFieldOptions.aspx?FieldID=" + fieldId), P + "btnAddOption", (P + "tbOptionValue", option));
				Assert.Contains(option, p.Html);
				// After a successful add the option textbox comes back empty.
				Assert.Equal("", p.Form[P + "tbOptionValue"]);
				// Exactly one row proves the option was stored once and under this field.
				Assert.Equal(1, Count("SELECT COUNT(*) FROM crmCustomFieldOptions WHERE FieldID=@f AND OptionValue=@v", ("f", fieldId), ("v", option)));
			}
			finally { Crm.DeleteCustomField(fieldId); }
		}

		[Fact]
		public void Adding_editing_and_deleting_fields_and_deleting_options_stay_disabled_in_the_trial()
		{
			var b = Browser.SignIn();
			string name = Browser.Unique("Locked");
			int fieldId = Crm.InsertCustomField(name, true, true, 3, true);
			InsertOption(fieldId, "Keep");
			// Counted after the field is inserted, so the comparison at the end only catches rows
			// the page itself adds or removes.
			int fields = Count("SELECT COUNT(*) FROM crmCustomFields");
			try
			{
				var list = b.Get("AdminCustomFields.aspx");
				var p = b.Submit(list, P + "btnAddField", (P + "tbFieldName", Browser.Unique("New field")));
				Assert.Contains("This feature is disabled in the trial/demo version", p.Html);
				// Takes the first __doPostBack target after this field's link in the list; &#39;
				// is the encoded apostrophe, and Singleline lets .*? run across lines.
				var row = Regex.Match(list.Html, "FieldID=" + fieldId + "\">.*?__doPostBack\\(&#39;([^&]+)&#39;", RegexOptions.Singleline);
				p = b.PostBack(list, row.Groups[1].Value);
				Assert.Contains("This feature is disabled in the trial/demo version", p.Html);
				Assert.Equal(fields, Count("SELECT COUNT(*) FROM crmCustomFields"));

				var edit = b.Get("AdminEditCustomField.aspx?FieldID=" + fieldId);
				p = b.Submit(edit, P + "btnSave", (P + "tbName", name + " renamed"));
				Assert.Contains("Editing a custom field is disabled in the TRIAL/DEMO version.", p.Html);
				// Reuses the same edit page, so this post carries the form as first loaded and not
				// the refused rename.
				p = b.Submit(edit, P + "btnEditOptions");
				Assert.Contains("Editing a custom field is disabled in the TRIAL/DEMO version.", p.Html);
				Assert.Equal(name, Db.Scalar("SELECT FieldName FROM crmCustomFields WHERE FieldID=@f", ("f", fieldId)));

				var options = b.Get("AdminCustomFieldOptions.aspx?FieldID=" + fieldId);
				// Posts back the first postback target on the options page, the one for the lone
				// "Keep" option.
				p = b.PostBack(options, Regex.Match(options.Html, "__doPostBack\\(&#39;([^&]+)&#39;").Groups[1].Value);
				Assert.Contains("This feature is disabled in the trial/demo version", p.Html);
				Assert.Equal(1, Count("SELECT COUNT(*) FROM crmCustomFieldOptions WHERE FieldID=@f", ("f", fieldId)));
			}
			finally { Crm.DeleteCustomField(fieldId); }
		}

		[Fact]
		public void Custom_fields_are_filled_on_a_company_a_contact_and_a_project()
		{
			var b = Browser.SignIn();
			string fieldName = Browser.Unique("Stage");
			int fieldId = Crm.InsertCustomField(fieldName, true, true, 3, true);
			// The two option ids, not their texts, are what the edit forms post and what the value
			// tables store.
			int won = InsertOption(fieldId, "Won"), lost = InsertOption(fieldId, "Lost");
			Db.Exec("INSERT INTO crmCompanies (InstanceID, Name) VALUES (0, @n)", ("n", Browser.Unique("Cf co")));
			int companyId = Count("SELECT MAX(CompanyID) FROM crmCompanies");
			Db.Exec("INSERT INTO crmContacts (InstanceID, FirstName, LastName, IsLead) VALUES (0, 'Cf', @n, 0)", ("n", Browser.Unique("Person")));
			int contactId = Count("SELECT MAX(ContactID) FROM crmContacts");
			Db.Exec("INSERT INTO crmProjects (InstanceID, Name, IsClosed) VALUES (0, @n, 0)", ("n", Browser.Unique("Cf project")));
			int projectId = Count("SELECT MAX(ProjectID) FROM crmProjects");
			try
			{
				var p = b.Get("CompanyEdit.aspx?CompanyID=" + companyId);
				Assert.Contains("name=\"CustomFieldValue" + fieldId + "\"", p.Html);
				// Posts the option id as the value; the stored value is then compared as that id's
				// string.
				p = b.Submit(p, P + "btnSubmit", ("CustomFieldValue" + fieldId, won.ToString()));
				Assert.Contains(fieldName, p.Html);
				Assert.Equal(won.ToString(), Db.Scalar("SELECT Value FROM crmCustomFieldCompanyValues WHERE CompanyID=@id AND FieldID=@f", ("id", companyId), ("f", fieldId)));

				p = b.Submit(b.Get("ContactEdit.aspx?ContactID=" + contactId), P + "btnSubmit", ("CustomFieldValue" + fieldId, lost.ToString()));
				Assert.Equal(lost.ToString(), Db.Scalar("SELECT Value FROM crmCustomFieldContactValues WHERE ContactID=@id AND FieldID=@f", ("id", contactId), ("f", fieldId)));

				p = b.Get("ProjectEdit.aspx?ProjectID=" + projectId);
				Assert.Contains("name=\"CustomFieldValue" + fieldId + "\"", p.Html);
				p = b.Submit(p, P + "btnSubmit", ("CustomFieldValue" + fieldId, won.ToString()));
				Assert.Contains("ProjectView.aspx?ProjectID=" + projectId, p.Url);
				// The view page shows the option text "Won", resolved from the stored id.
				Assert.Matches(Regex.Escape(fieldName) + ":</td>\\s*<td>Won</td>", p.Html);
				Assert.Equal(won.ToString(), Db.Scalar("SELECT Value FROM crmCustomFieldProjectValues WHERE ProjectID=@id AND FieldID=@f", ("id", projectId), ("f", fieldId)));
				Assert.Matches(Regex.Escape(fieldName) + ":</td>\\s*<td>Won</td>", b.Get("ProjectPrint.aspx?ProjectID=" + projectId).Html);

				// an empty value removes it again
				b.Submit(b.Get("ProjectEdit.aspx?ProjectID=" + projectId), P + "btnSubmit", ("CustomFieldValue" + fieldId, ""));
				// Counts every value row of the project, so no row of any field may remain.
				Assert.Equal(0, Count("SELECT COUNT(*) FROM crmCustomFieldProjectValues WHERE ProjectID=@id", ("id", projectId)));
			}
			finally
			{
				Crm.DeleteCustomField(fieldId);
				// Child rows such as comments, tags and view history are deleted before the record
				// row itself.
				foreach (var t in new[] { "crmComments", "crmProjectTags", "crmProjectViewHistory", "crmProjects" })
					Db.Exec("DELETE FROM " + t + " WHERE ProjectID=@id", ("id", projectId));
				foreach (var t in new[] { "crmComments", "crmCompanyTags", "crmCompanyViewHistory", "crmCompanies" })
					Db.Exec("DELETE FROM " + t + " WHERE CompanyID=@id", ("id", companyId));
				foreach (var t in new[] { "crmComments", "crmContactTags", "crmContactViewHistory", "crmContacts" })
					Db.Exec("DELETE FROM " + t + " WHERE ContactID=@id", ("id", contactId));
			}
		}
	}
}

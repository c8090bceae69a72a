/*
 * Integration tests for the leads and revenue reports. Each test inserts rows for instance 0
 * directly into the database, fetches the report with a signed-in browser, and matches
 * neighbouring table cells in the HTML against a count or a sum. The finally blocks delete every
 * row the test added, even when an assertion fails. Insert takes the largest key as the new row's
 * id, so it relies on no other insert into that table landing between its two statements.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeBex.Tests
{
	public class ReportsTests
	{
		/// <summary>
		/// Runs the insert and then reads the new row's id with a separate MAX query.
		/// </summary>
		static int Insert(string sql, string idSql, params (string name, object value)[] args)
		{
			Db.Exec(sql, args);
			return Convert.ToInt32(Db.Scalar(idSql));
		}

		/// <summary>
		/// Adds a lead with the fixed first name 'Lead' and the given status to instance 0.
		/// </summary>
		static int InsertLead(string lastName, int status)
		{
			return Insert("INSERT INTO crmContacts (InstanceID, FirstName, LastName, IsLead, LeadStatus) VALUES (0, 'Lead', @l, 1, @s)",
				"SELECT MAX(ContactID) FROM crmContacts", ("l", lastName), ("s", status));
		}

		[Fact]
		public void Leads_are_counted_by_status()
		{
			var b = Browser.SignIn();
			// Two leads get status 4 and one gets status 5, so each status checked below has at
			// least one row.
			int a = InsertLead(Browser.Unique("Junk"), 4), c = InsertLead(Browser.Unique("Junk"), 4), d = InsertLead(Browser.Unique("Lost"), 5);
			try
			{
				var p = b.Get("LeadsReport.aspx");
				Assert.Equal(200, p.Status);
				foreach (var (status, description) in new[] { (4, "Junk Lead"), (5, "Lost Lead") })
				{
					// The expected count is read from the database rather than fixed, because
					// leads with the same status may already exist; the page must show the total
					// for instance 0.
					var expected = Db.Scalar("SELECT COUNT(*) FROM crmContacts WHERE IsLead=1 AND InstanceID=0 AND LeadStatus=@s", ("s", status));
					// The pattern requires the status label cell to be followed by its count cell,
					// with only whitespace between them.
					Assert.Matches("<td>" + description + "</td>\\s*<td>" + expected + "</td>", p.Html);
				}
				Assert.Contains("RevenueReport.aspx", p.Html);
			}
			finally
			{
				// Only the three leads made here are removed, by their ids.
				foreach (var id in new[] { a, c, d })
					Db.Exec("DELETE FROM crmContacts WHERE ContactID=@id", ("id", id));
			}
		}

		[Fact]
		public void Revenue_sums_closed_projects_by_company_and_by_contact()
		{
			var b = Browser.SignIn();
			string company = Browser.Unique("Revenue co"), last = Browser.Unique("Buyer");
			int companyId = Insert("INSERT INTO crmCompanies (InstanceID, Name) VALUES (0, @n)", "SELECT MAX(CompanyID) FROM crmCompanies", ("n", company));
			int contactId = Insert("INSERT INTO crmContacts (InstanceID, FirstName, LastName, IsLead) VALUES (0, 'Rev', @l, 0)", "SELECT MAX(ContactID) FROM crmContacts", ("l", last));
			// The closed project is worth 750 and the open one 999, so the sum shows whether open
			// projects are left out.
			int closed = Insert("INSERT INTO crmProjects (InstanceID, Name, IsClosed, Value, ValueCurrency) VALUES (0, @n, 1, 750, 'USD')",
				"SELECT MAX(ProjectID) FROM crmProjects", ("n", Browser.Unique("Won")));
			int open = Insert("INSERT INTO crmProjects (InstanceID, Name, IsClosed, Value, ValueCurrency) VALUES (0, @n, 0, 999, 'USD')",
				"SELECT MAX(ProjectID) FROM crmProjects", ("n", Browser.Unique("Pending")));
			// Both projects are linked to the same company and contact, so both report rows see
			// one closed and one open project.
			foreach (var p in new[] { closed, open })
			{
				Db.Exec("INSERT INTO crmProjectCompanies (ProjectID, CompanyID) VALUES (@p, @c)", ("p", p), ("c", companyId));
				Db.Exec("INSERT INTO crmProjectContacts (ProjectID, ContactID) VALUES (@p, @c)", ("p", p), ("c", contactId));
			}
			try
			{
				var page = b.Get("RevenueReport.aspx");
				Assert.Equal(200, page.Status);
				// Expects 1 project and 750. If the open project were counted, the cells would
				// read 2 and 1749. The name is escaped because the unique suffix is not known to
				// be free of regex characters.
				Assert.Matches("<td>" + Regex.Escape(company) + "</td>\\s*<td>1</td>\\s*<td>750</td>", page.Html);
				// The contact row is labelled with the first name, a space and the last name.
				Assert.Matches("<td>Rev " + Regex.Escape(last) + "</td>\\s*<td>1</td>\\s*<td>750</td>", page.Html);
			}
			finally
			{
				// For each project, the link rows are deleted before the project row itself.
				foreach (var p in new[] { closed, open })
					foreach (var t in new[] { "crmProjectCompanies", "crmProjectContacts", "crmProjects" })
						Db.Exec("DELETE FROM " + t + " WHERE ProjectID=@p", ("p", p));
				Db.Exec("DELETE FROM crmCompanies WHERE CompanyID=@id", ("id", companyId));
				Db.Exec("DELETE FROM crmContacts WHERE ContactID=@id", ("id", contactId));
			}
		}
	}
}

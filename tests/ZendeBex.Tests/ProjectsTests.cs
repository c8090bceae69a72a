/*
 * Test the project pages: list filters, creation from a company or contact, the trial cap,
 * editing, closing and deleting, name uniqueness, members, tabs, instance separation, linking and
 * printing. Projects are made either through ProjectEdit.aspx with NewProject, which reads the new
 * id from the page the save lands on, or inserted directly with InsertProject. DeleteProject and
 * DeleteTag clear the rows in each test's finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeBex.Tests
{
	public class ProjectsTests
	{
		const string P = "ctl00$ContentPlaceHolder1$";

		// Creates a project through ProjectEdit.aspx (with the query given) and returns its id.
		static int NewProject(Browser b, string name, string query = "", params (string name, string value)[] fields)
		{
			// query can carry CompanyID or ContactID, so the form opens linked to that company or
			// contact; the extra fields are sent after the name.
			var p = b.Get("ProjectEdit.aspx" + query);
			p = b.Submit(p, P + "btnSubmit", new[] { (P + "tbName", name) }.Concat(fields).ToArray());
			// The saved form lands on ProjectView.aspx with the new id, so
			// ProjectView.aspx?ProjectID=57 gives 57; on failure the message carries the URL and
			// HTML.
			var m = Regex.Match(p.Url, @"ProjectView\.aspx\?ProjectID=(\d+)");
			Assert.True(m.Success, "saved: " + p.Url + "\n" + p.Html);
			return int.Parse(m.Groups[1].Value);
		}

		/// <summary>
		/// Inserts a project with USD as currency and returns the highest ProjectID as the new
		/// row's id; instanceId places it outside instance 0 when needed.
		/// </summary>
		internal static int InsertProject(string name, bool closed = false, decimal? value = null, int instanceId = 0)
		{
			Db.Exec("INSERT INTO crmProjects (InstanceID, Name, IsClosed, Value, ValueCurrency) VALUES (@i, @n, @c, @v, 'USD')",
				("i", instanceId), ("n", name), ("c", closed), ("v", value));
			return Convert.ToInt32(Db.Scalar("SELECT MAX(ProjectID) FROM crmProjects"));
		}

		internal static void DeleteProject(int id)
		{
			// Attachments go first, while the project's comments still link them; then every table
			// keyed by ProjectID is cleared, with crmProjects last.
			Db.Exec("DELETE FROM crmFileAttachments WHERE CommentID IN (SELECT CommentID FROM crmComments WHERE ProjectID=@id)", ("id", id));
			foreach (var t in new[] { "crmComments", "crmTasks", "crmProjectCompanies", "crmProjectContacts", "crmProjectTags",
				"crmCustomFieldProjectValues", "crmProjectViewHistory", "crmProjectSubscribers", "crmProjects" })
				Db.Exec("DELETE FROM " + t + " WHERE ProjectID=@id", ("id", id));
		}

		static void DeleteTag(string name)
		{
			// Tag links go before the tag rows they point to.
			Db.Exec("DELETE FROM crmProjectTags WHERE TagID IN (SELECT TagID FROM crmTags WHERE Name=@n)", ("n", name));
			Db.Exec("DELETE FROM crmTags WHERE Name=@n", ("n", name));
		}

		/// <summary>
		/// A project made through the form with a tag and an assignee, and a closed one inserted
		/// directly, are checked against the open list, the closed list, the tag filter and the
		/// assignee filter. Ids offset by 100000 are used where the filter should match nothing.
		/// </summary>
		[Fact]
		public void The_list_shows_open_or_closed_projects_and_filters_by_tag_and_assignee()
		{
			var b = Browser.SignIn();
			// Lowercased with spaces removed, so the tag text is a single lowercase word.
			string tag = Browser.Unique("ptag").ToLower().Replace(" ", "");
			string tagged = Browser.Unique("Tagged"), closed = Browser.Unique("Closed");
			int idT = NewProject(b, tagged, "", (P + "tbTags$tbTags", tag), (P + "ddlAssignTo", Crm.AdminId.ToString()));
			int idC = InsertProject(closed, closed: true);
			try
			{
				var p = b.Get("Projects.aspx");
				Assert.Contains("ProjectView.aspx?ProjectID=" + idT, p.Html);
				Assert.DoesNotContain(closed, p.Html);
				var tagId = Convert.ToInt32(Db.Scalar("SELECT TagID FROM crmTags WHERE Name=@n", ("n", tag)));
				Assert.Contains("Projects.aspx?TagID=" + tagId, p.Html);      // the tag cloud

				p = b.Get("Projects.aspx?Closed=1");
				Assert.Contains(closed, p.Html);
				Assert.DoesNotContain(tagged, p.Html);

				p = b.Get("Projects.aspx?TagID=" + tagId);
				Assert.Contains(tagged, p.Html);
				p = b.Get("Projects.aspx?TagID=" + (tagId + 100000));
				Assert.DoesNotContain(tagged, p.Html);

				p = b.Get("Projects.aspx?AssignedTo=" + Crm.AdminId);
				Assert.Contains(tagged, p.Html);
				p = b.Get("Projects.aspx?AssignedTo=" + (Crm.AdminId + 100000));
				Assert.DoesNotContain(tagged, p.Html);
				// An assignee with no projects must get the empty-list text.
				Assert.Contains("No projects.", p.Html);
			}
			finally { DeleteProject(idT); DeleteProject(idC); DeleteTag(tag); }
		}

		/// <summary>
		/// Opening the form with CompanyID or ContactID must link the saved project to that company
		/// or contact. The company name, which contains markup characters, must appear HTML-encoded
		/// in the notice.
		/// </summary>
		[Fact]
		public void A_project_is_created_from_a_company_and_from_a_contact()
		{
			var b = Browser.SignIn();
			string coName = Browser.Unique("Pco <R&D>");
			int companyId = Crm.InsertCompany(coName);
			int contactId = Crm.InsertContact("Proj", Browser.Unique("Person"));
			// These stay 0 if NewProject fails first, and the finally block still passes them to
			// DeleteProject.
			int fromCompany = 0, fromContact = 0;
			try
			{
				var form = b.Get("ProjectEdit.aspx?CompanyID=" + companyId);
				Assert.Contains("@" + WebUtility.HtmlEncode(coName) + "</a> will be involved with this project", form.Html);
				fromCompany = NewProject(b, Browser.Unique("From company"), "?CompanyID=" + companyId,
					(P + "tbValue", "250"), (P + "ddlCurrency", "EUR"));
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmProjectCompanies WHERE ProjectID=@p AND CompanyID=@c",
					("p", fromCompany), ("c", companyId))));
				Assert.Equal("EUR", Db.Scalar("SELECT ValueCurrency FROM crmProjects WHERE ProjectID=@p", ("p", fromCompany)));
				var view = b.Get("ProjectView.aspx?ProjectID=" + fromCompany);
				Assert.Contains("project created", view.Html);
				// A value of 250 in EUR must be shown as '250 €' on the view page.
				Assert.Contains("250 €", view.Html);

				fromContact = NewProject(b, Browser.Unique("From contact"), "?ContactID=" + contactId);
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmProjectContacts WHERE ProjectID=@p AND ContactID=@c",
					("p", fromContact), ("c", contactId))));
			}
			finally { DeleteProject(fromCompany); DeleteProject(fromContact); Crm.DeleteCompany(companyId); Crm.DeleteContact(contactId); }
		}

		/// <summary>
		/// Filler projects are inserted until crmProjects holds 3 rows in all instances; if 3 or
		/// more exist already, none are added. The form must then show the trial message, offer no
		/// submit button, and leave the count at 3.
		/// </summary>
		[Fact]
		public void The_fourth_project_is_refused_by_the_trial_cap()
		{
			var b = Browser.SignIn();
			var ids = new List<int>();
			while (Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmProjects")) < 3)
				ids.Add(InsertProject(Browser.Unique("Filler")));
			try
			{
				var p = b.Get("ProjectEdit.aspx");
				Assert.Contains("Only 3 projects are allowed in the trial version.", p.Html);
				Assert.DoesNotContain(P + "btnSubmit", p.Html);
				Assert.Equal(3L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmProjects")));
			}
			finally { ids.ForEach(DeleteProject); }
		}

		/// <summary>
		/// Name, value, assignee and the closed flag are edited through the form and each column is
		/// checked. A non-numeric value must then be refused with the stored 300 kept, and finally
		/// the project is deleted through the form.
		/// </summary>
		[Fact]
		public void A_project_is_edited_closed_and_deleted()
		{
			var b = Browser.SignIn();
			string name = Browser.Unique("Edit"), tag = Browser.Unique("gone").ToLower().Replace(" ", "");
			int id = NewProject(b, name, "", (P + "tbValue", "100"), (P + "tbTags$tbTags", tag));
			int contactId = Crm.InsertContact("Del", Browser.Unique("Member"));
			try
			{
				var edit = b.Get("ProjectEdit.aspx?ProjectID=" + id);
				Assert.Equal(name, edit.Form[P + "tbName"]);
				var p = b.Submit(edit, P + "btnSubmit", (P + "tbName", name + " 2"), (P + "tbValue", "300"),
					(P + "ddlAssignTo", Crm.AdminId.ToString()), (P + "cbClosed", "on"));
				Assert.Contains("ProjectView.aspx?ProjectID=" + id, p.Url);
				Assert.Contains("lblStatus\">Closed</span>", p.Html);
				Assert.Equal(name + " 2", Db.Scalar("SELECT Name FROM crmProjects WHERE ProjectID=@id", ("id", id)));
				Assert.Equal(true, Convert.ToBoolean(Db.Scalar("SELECT IsClosed FROM crmProjects WHERE ProjectID=@id", ("id", id))));
				Assert.Equal(300m, Convert.ToDecimal(Db.Scalar("SELECT Value FROM crmProjects WHERE ProjectID=@id", ("id", id))));
				Assert.Equal(Crm.AdminId, Convert.ToInt32(Db.Scalar("SELECT AssignedToUserID FROM crmProjects WHERE ProjectID=@id", ("id", id))));

				// a value that is not a number is refused
				p = b.Submit(b.Get("ProjectEdit.aspx?ProjectID=" + id), P + "btnSubmit", (P + "tbValue", "lots"));
				Assert.Contains("Value must be a number", p.Html);
				Assert.Equal(300m, Convert.ToDecimal(Db.Scalar("SELECT Value FROM crmProjects WHERE ProjectID=@id", ("id", id))));

				// deleting takes the project's contact and tag links with it
				Db.Exec("INSERT INTO crmProjectContacts (ProjectID, ContactID) VALUES (@p, @c)", ("p", id), ("c", contactId));
				// A contact link was inserted just before, so the delete has a contact link as
				// well as the tag link made with the project.
				p = b.Submit(b.Get("ProjectEdit.aspx?ProjectID=" + id), P + "btnDelete");
				Assert.EndsWith("Projects.aspx", p.Url);
				// No rows may remain for the id in the project, contact-link and tag-link tables.
				foreach (var t in new[] { "crmProjects", "crmProjectContacts", "crmProjectTags" })
					Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM " + t + " WHERE ProjectID=@id", ("id", id))));
			}
			finally { DeleteProject(id); DeleteTag(tag); Crm.DeleteContact(contactId); }
		}

		/// <summary>
		/// Saving a new project under an existing name must show an error and leave a single row
		/// with that name.
		/// </summary>
		[Fact]
		public void A_second_project_may_not_take_the_same_name()
		{
			var b = Browser.SignIn();
			string name = Browser.Unique("Twice");
			int id = NewProject(b, name);
			try
			{
				var p = b.Submit(b.Get("ProjectEdit.aspx"), P + "btnSubmit", (P + "tbName", name));
				Assert.Contains("A project with this name already exists", p.Html);
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmProjects WHERE Name=@n", ("n", name))));
			}
			finally { DeleteProject(id); }
		}

		/// <summary>
		/// A company and a contact are added on the view page by posting their ids in the add
		/// inputs, then removed with each list's remove button.
		/// </summary>
		[Fact]
		public void Companies_and_contacts_are_added_to_and_removed_from_a_project()
		{
			var b = Browser.SignIn();
			string coName = Browser.Unique("Member co"), last = Browser.Unique("Member");
			int companyId = Crm.InsertCompany(coName);
			int contactId = Crm.InsertContact("Mem", last);
			int id = InsertProject(Browser.Unique("Members"));
			try
			{
				var p = b.Get("ProjectView.aspx?ProjectID=" + id);
				p = b.Submit(p, P + "btnAdd", ("inputAddCompany", companyId.ToString()));
				p = b.Submit(p, P + "btnAdd", ("inputAddContact", contactId.ToString()));
				Assert.Contains("CompanyView.aspx?CompanyID=" + companyId, p.Html);
				Assert.Contains("ContactView.aspx?ContactID=" + contactId, p.Html);
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmProjectCompanies WHERE ProjectID=@p AND CompanyID=@c", ("p", id), ("c", companyId))));
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmProjectContacts WHERE ProjectID=@p AND ContactID=@c", ("p", id), ("c", contactId))));

				// ctl00 names the first row of each list, which here is the only member.
				p = b.PostBack(p, P + "rptCompanies$ctl00$btnRemoveCompany");
				Assert.DoesNotContain("CompanyView.aspx?CompanyID=" + companyId, p.Html);
				p = b.PostBack(p, P + "rptContacts$ctl00$btnRemoveContact");
				Assert.DoesNotContain("ContactView.aspx?ContactID=" + contactId, p.Html);
				Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmProjectCompanies WHERE ProjectID=@p", ("p", id))));
				Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmProjectContacts WHERE ProjectID=@p", ("p", id))));
			}
			finally { DeleteProject(id); Crm.DeleteCompany(companyId); Crm.DeleteContact(contactId); }
		}

		/// <summary>
		/// A project inserted with a value is used on each tab: a note on the default tab, a task
		/// on the Tasks tab and a linked file on the Files tab, each checked on the page and in its
		/// table.
		/// </summary>
		[Fact]
		public void A_project_is_viewed_with_its_notes_tasks_and_files_tabs()
		{
			var b = Browser.SignIn();
			int id = InsertProject(Browser.Unique("Tabs"), value: 42);
			string note = Browser.Unique("project note"), task = Browser.Unique("project task"), file = Browser.Unique("doc") + ".txt";
			try
			{
				var p = b.Get("ProjectView.aspx?ProjectID=" + id);
				Assert.Contains("ProjectEdit.aspx?ProjectID=" + id, p.Html);
				Assert.Contains("lblStatus\">Open</span>", p.Html);
				p = b.Submit(p, P + "Comments1$btnAddCommentNoAttach", (P + "Comments1$tbNewComment", note));
				Assert.Contains(note, p.Html);
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmComments WHERE ProjectID=@p AND Body=@b", ("p", id), ("b", note))));

				p = b.Get("ProjectView.aspx?ProjectID=" + id + "&Tasks=1");
				// The Tasks tab must not render the notes form.
				Assert.DoesNotContain(P + "Comments1$btnAddCommentNoAttach", p.Html);
				p = b.Submit(p, P + "Tasks1$btnAddTask", (P + "Tasks1$tbNewTask", task));
				Assert.Contains(task, p.Html);
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmTasks WHERE ProjectID=@p AND TaskText=@t", ("p", id), ("t", task))));

				p = b.Get("ProjectView.aspx?ProjectID=" + id + "&Files=1");
				p = b.Submit(p, P + "Files1$btnAdd", ("gdFile", "https://docs.google.com/document/d/x"), ("gdFileName", file));
				Assert.Contains(file, p.Html);
				// The file row hangs off a comment, so it is found through a join on CommentID.
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar(
					"SELECT COUNT(*) FROM crmFileAttachments a JOIN crmComments c ON c.CommentID=a.CommentID WHERE c.ProjectID=@p AND a.FileName=@f",
					("p", id), ("f", file))));
			}
			finally { DeleteProject(id); }
		}

		/// <summary>
		/// For the signed-in user, a project of instance 999 must show neither its name nor the add
		/// button on the view page, nor its name on the print page.
		/// </summary>
		[Fact]
		public void A_project_of_another_instance_is_not_shown()
		{
			var b = Browser.SignIn();
			string name = Browser.Unique("Elsewhere");
			int id = InsertProject(name, instanceId: 999);
			try
			{
				var p = b.Get("ProjectView.aspx?ProjectID=" + id);
				Assert.DoesNotContain(name, p.Html);
				Assert.DoesNotContain(P + "btnAdd", p.Html);
				Assert.DoesNotContain(name, b.Get("ProjectPrint.aspx?ProjectID=" + id).Html);
			}
			finally { DeleteProject(id); }
		}

		/// <summary>
		/// The project is linked from the company's and the contact's Projects tab by posting its
		/// id, and the project page must then link back to both.
		/// </summary>
		[Fact]
		public void A_project_is_linked_from_a_company_and_a_contact()
		{
			var b = Browser.SignIn();
			string name = Browser.Unique("Linked");
			int companyId = Crm.InsertCompany(Browser.Unique("Link co"));
			int contactId = Crm.InsertContact("Link", Browser.Unique("Person"));
			int id = InsertProject(name, value: 70);
			try
			{
				var p = b.Get("CompanyView.aspx?CompanyID=" + companyId + "&Projects=1");
				Assert.DoesNotContain(name, p.Html);
				p = b.Submit(p, P + "Projects1$btnAdd", ("inputAddProject", id.ToString()));
				Assert.Contains("ProjectView.aspx?ProjectID=" + id, p.Html);
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmProjectCompanies WHERE ProjectID=@p AND CompanyID=@c", ("p", id), ("c", companyId))));

				p = b.Get("ContactView.aspx?ContactID=" + contactId + "&Projects=1");
				p = b.Submit(p, P + "Projects1$btnAdd", ("inputAddProject", id.ToString()));
				Assert.Contains("ProjectView.aspx?ProjectID=" + id, p.Html);
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmProjectContacts WHERE ProjectID=@p AND ContactID=@c", ("p", id), ("c", contactId))));

				p = b.Get("ProjectView.aspx?ProjectID=" + id);
				Assert.Contains("CompanyView.aspx?CompanyID=" + companyId, p.Html);
				Assert.Contains("ContactView.aspx?ContactID=" + contactId, p.Html);
			}
			finally { DeleteProject(id); Crm.DeleteCompany(companyId); Crm.DeleteContact(contactId); }
		}

		[Fact]
		public void A_project_is_printed()
		{
			var b = Browser.SignIn();
			// The name and the user name carry '<', '>' or '&', and a time suffix keeps the user
			// name unique between runs.
			string name = Browser.Unique("Print <R&D>"), user = "tom&jerry" + DateTime.Now.ToString("HHmmssfff");
			int userId = Crm.InsertUser(user);
			int id = NewProject(b, name, "", (P + "ddlAssignTo", userId.ToString()));
			try
			{
				// The print page must answer 200, carry the trial notice and leave out the menu;
				// both pages must show the encoded name and a link to the assignee.
				var p = b.Get("ProjectPrint.aspx?ProjectID=" + id);
				Assert.Equal(200, p.Status);
				Assert.Contains("trial version", p.Html);
				Assert.DoesNotContain("id=\"menu\"", p.Html);
				// the name and the assignee's user name are shown as text, on the print and the view page
				foreach (var page in new[] { p, b.Get("ProjectView.aspx?ProjectID=" + id) })
				{
					Assert.Contains(WebUtility.HtmlEncode(name), page.Html);
					Assert.Contains("ViewUser.aspx?UserID=" + userId, page.Html);
					Assert.Contains(">" + WebUtility.HtmlEncode(user) + "</a>", page.Html);
				}
			}
			finally { DeleteProject(id); Crm.DeleteUser(user); }
		}
	}
}

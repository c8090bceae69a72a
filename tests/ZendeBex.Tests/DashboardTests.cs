/*
 * Compares the home page with the database: its four totals, the notes feed with its "more" and
 * "mine" postbacks, and the recently viewed list returned by the ajax handler. Tests that add a
 * company do so in instance 0 and remove it with Crm.DeleteCompany in finally.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeBex.Tests
{
	public class DashboardTests
	{
		/// <summary>
		/// Pulls the number after a linked label, e.g. "&gt;Companies&lt;/a&gt;:
		/// &lt;b&gt;12&lt;/b&gt;" gives 12; if the label is missing the empty group makes int.Parse
		/// throw.
		/// </summary>
		static int Total(string html, string label)
		{
			return int.Parse(Regex.Match(html, ">" + label + "</a>: <b>(\\d+)</b>").Groups[1].Value);
		}

		[Fact]
		public void The_dashboard_shows_the_totals()
		{
			var p = Browser.SignIn().Get("Default.aspx");
			Assert.Equal(Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmCompanies WHERE InstanceID=0")), Total(p.Html, "Companies"));
			// Contacts and leads share crmContacts and are split by IsLead.
			Assert.Equal(Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmContacts WHERE InstanceID=0 AND IsLead=0")), Total(p.Html, "Contacts"));
			Assert.Equal(Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmContacts WHERE InstanceID=0 AND IsLead=1")), Total(p.Html, "Leads"));
			Assert.Equal(Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmProjects WHERE InstanceID=0")), Total(p.Html, "Projects"));
		}

		[Fact]
		public void The_feed_shows_20_notes_more_on_request_and_only_mine_on_request()
		{
			string tag = Browser.Unique("Feed");
			Db.Exec("INSERT INTO crmCompanies (InstanceID, Name) VALUES (0, @n)", ("n", tag + " <R&D>"));
			int companyId = Convert.ToInt32(Db.Scalar("SELECT MAX(CompanyID) FROM crmCompanies"));
			try
			{
				// 21 notes, one more than the 20 the feed shows, so note 1 is the one left off the
				// first page; the trailing period keeps "note 2." from matching "note 21.".
				for (int i = 1; i <= 21; i++)
					Db.Exec("INSERT INTO crmComments (InstanceID, CompanyID, UserID, Body, CommentType, CommentDate) VALUES (0, @c, @u, @b, 1, NOW())",
						("c", companyId), ("u", Crm.AdminId), ("b", tag + " note " + i + "."));

				var b = Browser.SignIn();
				var p = b.Get("Default.aspx");
				Assert.Contains(tag + " note 2.", p.Html);
				Assert.DoesNotContain(tag + " note 1.", p.Html);
				// The company link text is HTML-encoded with spaces as &nbsp;, e.g. "X <R&D>"
				// appears as ">X&nbsp;&lt;R&amp;D&gt;</a>".
				Assert.Contains(">" + (tag + " &lt;R&amp;D&gt;").Replace(" ", "&nbsp;") + "</a>", p.Html);

				p = b.PostBack(p, "ctl00$ContentPlaceHolder1$btnMore");
				Assert.Contains(tag + " note 1.", p.Html);

				string mine = "ctl00$ContentPlaceHolder1$cbShowMine";
				// Ticking the "mine" box hides the notes while the company is not assigned to the
				// admin, even though the admin wrote them.
				Assert.DoesNotContain(tag, b.PostBack(p, mine, "", (mine, "on")).Html);
				Db.Exec("UPDATE crmCompanies SET AssignedToUserID=@u WHERE CompanyID=@c", ("u", Crm.AdminId), ("c", companyId));
				// Once the company is assigned to the admin, the same postback shows its notes.
				Assert.Contains(tag + " note 21.", b.PostBack(p, mine, "", (mine, "on")).Html);
			}
			finally
			{
				Crm.DeleteCompany(companyId);
			}
		}

		[Fact]
		public void Recently_viewed_items_are_listed()
		{
			string name = Browser.Unique("Recent");
			Db.Exec("INSERT INTO crmCompanies (InstanceID, Name) VALUES (0, @n)", ("n", name));
			int companyId = Convert.ToInt32(Db.Scalar("SELECT MAX(CompanyID) FROM crmCompanies"));
			try
			{
				var b = Browser.SignIn();
				Assert.Contains("ShowRecent()", b.Get("Default.aspx").Html);
				// Viewing the company is what puts it on the recent list read next.
				b.Get("CompanyView.aspx?CompanyID=" + companyId);
				// The list comes from the ajax handler as an HTML fragment with single-quoted
				// links.
				string html = b.Raw("POST", "ajaxutils.ashx", "mode=recent", "application/x-www-form-urlencoded");
				Assert.Contains("<a href='CompanyView.aspx?CompanyID=" + companyId + "'>" + name + "</a>", html);
			}
			finally
			{
				Crm.DeleteCompany(companyId);
			}
		}
	}
}

/*
 * Tests hosted instances, each reached through its own host name: an expired instance is refused
 * at sign-in, the notice beside the logo depends on the instance and the user's role, records of
 * another instance stay hidden, and an unknown host name gives an error. Instances creates each
 * instance with its settings and an administrator, and tests delete them in finally.
 */
using System;
using Xunit;

namespace ZendeBex.Tests
{
	public class InstanceTests
	{
		[Fact]
		public void An_expired_instance_is_refused_at_sign_in_while_one_in_its_trial_is_let_in()
		{
			int expired = Instances.Create(DateTime.Now.AddDays(-1));
			int trial = Instances.Create(DateTime.Now.AddDays(10));
			try
			{
				var b = new Browser { Host = Instances.Host(expired) };
				var p = Instances.SignIn(b);
				// The refused sign-in leaves the browser on the login page, and later pages send
				// it back there.
				Assert.Contains("Login.aspx", p.Url);
				Assert.Contains("Login.aspx", b.Get("Companies.aspx").Url);

				b = new Browser { Host = Instances.Host(trial) };
				p = Instances.SignIn(b);
				Assert.DoesNotContain("Login.aspx", p.Url);
				Assert.EndsWith("Companies.aspx", b.Get("Companies.aspx").Url);
			}
			finally { Instances.Delete(expired); Instances.Delete(trial); }
		}

		[Fact]
		public void The_notice_beside_the_logo_shows_expiry_and_upgrade_to_an_instance_administrator_only()
		{
			int id = Instances.Create(DateTime.Now.AddDays(3));
			// An extra non-administrator user, with its password stored as MD5 the way Create
			// stores the owner's.
			Db.Exec("INSERT INTO crmUsers (InstanceID, UserName, Email, Password, IsAdministrator) VALUES (@id, 'plain', 'plain@t.test', MD5('pw'), 0)", ("id", id));
			try
			{
				string html = Instances.SignIn(new Browser { Host = Instances.Host(id) }).Html;
				Assert.Contains(">upgrade</a>", html);
				// The date is formatted with the test process's short date format, so this holds
				// only while it matches the site's.
				Assert.Contains("expires on " + DateTime.Now.AddDays(3).ToShortDateString(), html);
				Assert.Contains("see full version pricing", html);

				var b = new Browser { Host = Instances.Host(id) };
				var p = b.Get("Login.aspx");
				// p.Name resolves each short control name to the full posted name on the login
				// page.
				html = b.Submit(p, p.Name("btnLogin"), (p.Name("tbUsername"), "plain"), (p.Name("tbPassword"), "pw")).Html;
				Assert.DoesNotContain(">upgrade</a>", html);
				Assert.DoesNotContain("expires on", html);
				Assert.Contains("see full version pricing", html);

				// instance 0 shows the trial notice alone, to its administrator too
				html = Browser.SignIn().Get("Default.aspx").Html;
				Assert.DoesNotContain(">upgrade</a>", html);
				Assert.DoesNotContain("expires on", html);
				Assert.Contains("see full version pricing", html);
			}
			finally { Instances.Delete(id); }
		}

		[Fact]
		public void Records_of_another_instance_are_not_shown()
		{
			string name = Browser.Unique("Elsewhere");
			// Inserts a row with the shared name and returns its id as the table's MAX of the key
			// column.
			int Insert(string sql, string table, string key)
			{
				Db.Exec(sql, ("n", name));
				return Convert.ToInt32(Db.Scalar("SELECT MAX(" + key + ") FROM " + table));
			}
			// All three rows belong to instance 999, not instance 0, which the signed-in browser
			// uses.
			int companyId = Insert("INSERT INTO crmCompanies (InstanceID, Name) VALUES (999, @n)", "crmCompanies", "CompanyID");
			int contactId = Insert("INSERT INTO crmContacts (InstanceID, FirstName, LastName) VALUES (999, 'Eve', @n)", "crmContacts", "ContactID");
			int taskId = Insert("INSERT INTO crmTasks (InstanceID, TaskText, DueDate) VALUES (999, @n, NOW())", "crmTasks", "TaskID");
			try
			{
				var b = Browser.SignIn();
				foreach (var page in new[] { "CompanyView.aspx?CompanyID=" + companyId, "ContactView.aspx?ContactID=" + contactId,
					"ContactPrint.aspx?ContactID=" + contactId, "GetICalendarTask.ashx?TaskID=" + taskId })
					Assert.DoesNotContain(name, b.Get(page).Html);
			}
			finally
			{
				Crm.DeleteCompany(companyId);
				Crm.DeleteContact(contactId);
				Db.Exec("DELETE FROM crmTasks WHERE TaskID=@id", ("id", taskId));
			}
		}

		[Fact]
		public void An_unknown_instance_name_gives_an_error()
		{
			var p = new Browser { Host = "nosuch" + DateTime.Now.Ticks + ".localhost:8080" }.Get("Login.aspx");
			Assert.StartsWith("Error - Instance 'nosuch", p.Html);
			Assert.Contains("' not found.", p.Html);
		}
	}

	// Hosted instances for the tests, each a trial with its settings row and one user, reached through their
	// own host; removed again.
	static class Instances
	{
		public const string User = "owner", Password = "secret";
		static readonly Random _random = new Random();

		// A new instance expiring as given, with the help desk settings given and the user User / Password (stored
		// as the site stores it).
		public static int Create(DateTime expires, string hdRootUrl = null, string hdSharedKey = null)
		{
			// ids are never reused: the site keeps each instance's settings for as long as it runs
			int id;
			// Random.Next excludes its upper bound, so ids fall in 2000000 to int.MaxValue - 1;
			// drawing repeats until an id is unused.
			do id = _random.Next(2000000, int.MaxValue);
			while (Db.Scalar("SELECT InstanceID FROM crmInstances WHERE InstanceID=@id", ("id", id)) != null);
			// the settings row first: the site makes a default one for an instance it meets without
			Db.Exec("INSERT INTO crmSettings (InstanceID, AutoLoginSharedSecret, HDRootUrl, HDSharedKey) VALUES (@id, @s, @u, @k)",
				("id", id), ("s", Guid.NewGuid().ToString("N").Substring(0, 14)), ("u", hdRootUrl), ("k", hdSharedKey));
			// The name "t" + id is what Host puts in front of ".localhost:8080".
			Db.Exec("INSERT INTO crmInstances (InstanceID, Name, IsTrial, ExpirationDate) VALUES (@id, @n, 1, @e)",
				("id", id), ("n", "t" + id), ("e", expires));
			Db.Exec("INSERT INTO crmUsers (InstanceID, UserName, Email, Password, IsAdministrator) VALUES (@id, @u, @e, MD5(@p), 1)",
				("id", id), ("u", User), ("e", User + "@t" + id + ".test"), ("p", Password));
			return id;
		}

		public static string Host(int id)
		{
			// E.g. id 2000005 gives "t2000005.localhost:8080".
			return "t" + id + ".localhost:8080";
		}

		public static WebPage SignIn(Browser b)
		{
			// The login page is fetched first so Name can resolve the control names and Submit can
			// post its form.
			var p = b.Get("Login.aspx");
			return b.Submit(p, p.Name("btnLogin"), (p.Name("tbUsername"), User), (p.Name("tbPassword"), Password));
		}

		public static void Delete(int id)
		{
			// View history rows carry only a CompanyID, so they go first, while the instance's
			// companies still identify them; the instance row itself is removed last.
			Db.Exec("DELETE FROM crmCompanyViewHistory WHERE CompanyID IN (SELECT CompanyID FROM crmCompanies WHERE InstanceID=@id)", ("id", id));
			foreach (var t in new[] { "crmCompanies", "crmUsers", "crmSettings", "crmInstances" })
				Db.Exec("DELETE FROM " + t + " WHERE InstanceID=@id", ("id", id));
		}
	}
}

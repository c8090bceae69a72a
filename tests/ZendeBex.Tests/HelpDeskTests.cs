/*
 * Checks the CRM's help desk ties: the company page's link to the help desk for a known company,
 * the company list web service guarded by the instance's shared secret, and AutoLogin by a
 * password hash or by a shared-secret hash. Help desk tests run in a fresh instance from
 * Instances.Create holding the help desk URL and key, and a company that must take id 1 to be
 * mapped. Md5 builds the lowercase hex hashes the AutoLogin requests carry.
 */
using System;
using Xunit;

namespace ZendeBex.Tests
{
	// The CRM and the help desk: the company's link to it (through the help desk's stand-in on 127.0.0.1:8081,
	// stubs/helpdesk), the company list it reads and the sign-in it sends users through.
	public class HelpDeskTests
	{
		// what stubs/helpdesk/web.config keeps: its shared secret and CRM company 1 = help desk company 101
		const string HdUrl = "http://127.0.0.1:8081", HdKey = "hd-shared-secret";
		const int MappedCompanyId = 1, HdCompanyId = 101;
		/// <summary>
		/// Only the start of the title attribute is matched, so the wording that follows it does
		/// not matter.
		/// </summary>
		const string Unable = "title=\"Unable to find the company in ";

		/// <summary>
		/// With companyId null the id is left to the database; the id is read back by the name,
		/// which Browser.Unique keeps unique.
		/// </summary>
		static int InsertCompany(int instanceId, string name, int? companyId = null)
		{
			Db.Exec("INSERT INTO crmCompanies (CompanyID, InstanceID, Name) VALUES (@c, @i, @n)", ("c", companyId), ("i", instanceId), ("n", name));
			return Convert.ToInt32(Db.Scalar("SELECT CompanyID FROM crmCompanies WHERE Name=@n", ("n", name)));
		}

		static int InsertMappedCompany(int instanceId)
		{
			// CompanyID is shared by all instances, so the test fails early if company 1 already
			// exists anywhere.
			Assert.True(Db.Scalar("SELECT Name FROM crmCompanies WHERE CompanyID=@c", ("c", MappedCompanyId)) == null, "company " + MappedCompanyId + " is free");
			return InsertCompany(instanceId, Browser.Unique("Mapped"), MappedCompanyId);
		}

		[Fact]
		public void A_company_the_help_desk_knows_links_to_it_and_another_says_it_is_not_found()
		{
			// An expiry 10 days ahead keeps the instance open for sign-in.
			int instance = Instances.Create(DateTime.Now.AddDays(10), HdUrl, HdKey);
			try
			{
				int mapped = InsertMappedCompany(instance), other = InsertCompany(instance, Browser.Unique("Unmapped"));
				var b = new Browser { Host = Instances.Host(instance) };
				Instances.SignIn(b);

				var p = b.Get("CompanyView.aspx?CompanyID=" + mapped);
				// The link is the help desk URL with the mapped help desk company id, here
				// FromCompanyID=101.
				Assert.Contains("href=\"" + HdUrl + "/?FromCompanyID=" + HdCompanyId + "\"", p.Html);
				Assert.DoesNotContain(Unable, p.Html);

				p = b.Get("CompanyView.aspx?CompanyID=" + other);
				Assert.Contains(Unable, p.Html);
				Assert.DoesNotContain("FromCompanyID", p.Html);
			}
			finally { Instances.Delete(instance); }
		}

		[Fact]
		public void Without_the_settings_there_is_no_link_and_with_a_wrong_key_the_help_desk_refuses()
		{
			int own = InsertCompany(0, Browser.Unique("NoDesk"));
			// A key with an extra "x" differs from the shared one, so even the mapped company is
			// reported as not found.
			int instance = Instances.Create(DateTime.Now.AddDays(10), HdUrl, HdKey + "x");
			try
			{
				var p = Browser.SignIn().Get("CompanyView.aspx?CompanyID=" + own);
				Assert.Contains("NoDesk", p.Html);
				// Instance 0 is expected to have no help desk settings, so the help desk row is
				// absent from its page.
				Assert.DoesNotContain("trHelpdesk", p.Html);

				int mapped = InsertMappedCompany(instance);
				var b = new Browser { Host = Instances.Host(instance) };
				Instances.SignIn(b);
				p = b.Get("CompanyView.aspx?CompanyID=" + mapped);
				Assert.Contains(Unable, p.Html);
				Assert.DoesNotContain("FromCompanyID", p.Html);
			}
			finally { Crm.DeleteCompany(own); Instances.Delete(instance); }
		}

		[Fact]
		public void The_company_list_is_given_for_the_shared_secret_and_refused_without_it()
		{
			string name = Browser.Unique("Listed");
			int id = InsertCompany(0, name);
			try
			{
				string secret = (string)Db.Scalar("SELECT AutoLoginSharedSecret FROM crmSettings WHERE InstanceID=0");
				// The secret is URL-escaped because it is sent as a form-encoded POST body.
				string xml = new Browser().Raw("POST", "webservice.asmx/GetCompaniesList", "sharedSecret=" + Uri.EscapeDataString(secret), "application/x-www-form-urlencoded");
				Assert.Contains("<Name>" + name + "</Name>", xml);
				Assert.Contains("<CompanyID>" + id + "</CompanyID>", xml);

				xml = new Browser().Raw("POST", "webservice.asmx/GetCompaniesList", "sharedSecret=" + Uri.EscapeDataString(secret + "x"), "application/x-www-form-urlencoded");
				// A wrong secret yields a nil result and no company names.
				Assert.Contains("xsi:nil=\"true\"", xml);
				Assert.DoesNotContain(name, xml);
			}
			finally { Crm.DeleteCompany(id); }
		}

		[Fact]
		public void AutoLogin_signs_a_user_in_by_the_password_hash()
		{
			// The stored Password value itself is passed as pswHash.
			string hash = (string)Db.Scalar("SELECT Password FROM crmUsers WHERE UserName='admin' AND InstanceID=0");
			var b = new Browser();
			var p = b.Get("AutoLogin.aspx?username=admin&pswHash=" + hash + "&ReturnUrl=Companies.aspx");
			Assert.EndsWith("/Companies.aspx", p.Url);
			// The session persists, so other pages open without signing in again.
			Assert.EndsWith("/Projects.aspx", b.Get("Projects.aspx").Url);
		}

		[Fact]
		public void AutoLogin_by_the_shared_secret_hash_creates_a_missing_user()
		{
			string user = "hd" + DateTime.Now.Ticks, email = user + "@desk.test";
			string secret = (string)Db.Scalar("SELECT AutoLoginSharedSecret FROM crmSettings WHERE InstanceID=0");
			try
			{
				var b = new Browser();
				// userHash is the MD5 of user name, email and the instance's shared secret joined
				// with no separator.
				var p = b.Get("AutoLogin.aspx?username=" + user + "&email=" + Uri.EscapeDataString(email) + "&FirstName=Ann&userHash=" +
					Md5(user + email + secret) + "&ReturnUrl=Companies.aspx");
				Assert.EndsWith("/Companies.aspx", p.Url);
				Assert.Equal(email, Db.Scalar("SELECT Email FROM crmUsers WHERE UserName=@u AND InstanceID=0 AND FirstName='Ann'", ("u", user)));

				// the next time the same user is signed in, not made again
				p = new Browser().Get("AutoLogin.aspx?username=" + user + "&email=" + Uri.EscapeDataString(email) + "&userHash=" + Md5(user + email + secret));
				// Without a ReturnUrl the user lands on Default.aspx.
				Assert.EndsWith("/Default.aspx", p.Url);
				Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM crmUsers WHERE UserName=@u", ("u", user))));
			}
			finally { Db.Exec("DELETE FROM crmUsers WHERE UserName=@u", ("u", user)); }
		}

		[Fact]
		public void AutoLogin_refuses_a_wrong_hash()
		{
			string user = "hd" + DateTime.Now.Ticks, email = user + "@desk.test";
			var b = new Browser();
			// The hash uses "guess" in place of the shared secret, so it cannot match.
			var p = b.Get("AutoLogin.aspx?username=" + user + "&email=" + Uri.EscapeDataString(email) + "&userHash=" + Md5(user + email + "guess"));
			Assert.Contains("Invalid parameters passed", p.Html);
			Assert.Null(Db.Scalar("SELECT UserID FROM crmUsers WHERE UserName=@u", ("u", user)));

			p = b.Get("AutoLogin.aspx?username=admin&pswHash=" + Md5("guess"));
			Assert.Contains("Invalid parameters passed", p.Html);
			// A refused AutoLogin leaves the browser signed out, so Companies.aspx redirects to
			// the login page.
			Assert.Contains("Login.aspx", b.Get("Companies.aspx").Url);
		}

		[Fact]
		public void AutoLogin_returns_only_within_the_site()
		{
			string hash = (string)Db.Scalar("SELECT Password FROM crmUsers WHERE UserName='admin' AND InstanceID=0");
			// A protocol-relative ReturnUrl to another host is not followed; the user lands on
			// Default.aspx.
			var p = new Browser().Get("AutoLogin.aspx?username=admin&pswHash=" + hash + "&ReturnUrl=" + Uri.EscapeDataString("//127.0.0.1:8081/"));
			Assert.Equal(Browser.BaseUrl + "Default.aspx", p.Url);
		}

		/// <summary>
		/// BitConverter writes the hash as dash-separated hex pairs; removing the dashes and
		/// lowercasing gives the 32-character form compared with.
		/// </summary>
		static string Md5(string text)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
		}
	}
}

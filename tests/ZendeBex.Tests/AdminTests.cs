/*
 * Drives the CRM's admin pages through Browser as a signed-in administrator, then checks the
 * outcome in the database with Db and by trying to sign in. Each test that needs an account makes
 * a uniquely named user with Crm.InsertUser or through the pages. It removes that user in a
 * finally block, so a failed assertion leaves no account behind.
 */
using System;
using System.Text;
using Xunit;

namespace ZendeBex.Tests
{
	public class AdminTests
	{
		/// <summary>
		/// Prefix of the field and button names on the pages built inside the content placeholder;
		/// Login.aspx is instead addressed through p.Name.
		/// </summary>
		const string P = "ctl00$ContentPlaceHolder1$";

		/// <summary>
		/// Uses a new Browser, so the session of the admin who made the user plays no part. A
		/// refused sign-in is recognised by the reply still being Login.aspx.
		/// </summary>
		static bool CanSignIn(string user, string password)
		{
			var b = new Browser();
			var p = b.Get("Login.aspx");
			p = b.Submit(p, p.Name("btnLogin"), (p.Name("tbUsername"), user), (p.Name("tbPassword"), password));
			return !p.Url.Contains("Login.aspx");
		}

		/// <summary>
		/// Removes spaces and hyphens, so "a b-c" gives "abc"; the result is used as user name,
		/// mail prefix and CSV field alike.
		/// </summary>
		static string Name(string userName) => userName.Replace(" ", "").Replace("-", "");

		[Fact]
		public void The_admin_home_links_the_admin_pages()
		{
			var p = Browser.SignIn().Get("Admin.aspx");
			Assert.Equal(200, p.Status);
			Assert.Contains("href=\"AdminSettings.aspx\"", p.Html);
			Assert.Contains("href=\"AdminUsers.aspx\"", p.Html);
			Assert.Contains("href=\"AdminCustomFields.aspx\"", p.Html);
		}

		[Fact]
		public void A_non_admin_is_sent_away_from_the_admin_pages()
		{
			// A user inserted without a password signs in with "pw", which the tests below rely
			// on.
			string user = Name(Browser.Unique("plain"));
			Crm.InsertUser(user);
			try
			{
				var b = Browser.SignIn(user, "pw");
				// Both the users page and the admin home send a non-admin to Default.aspx.
				Assert.EndsWith("Default.aspx", b.Get("AdminUsers.aspx").Url);
				Assert.EndsWith("Default.aspx", b.Get("Admin.aspx").Url);
			}
			finally { Crm.DeleteUser(user); }
		}

		[Fact]
		public void The_users_are_listed()
		{
			var b = Browser.SignIn();
			string user = Name(Browser.Unique("listed"));
			int id = Crm.InsertUser(user);
			try
			{
				var p = b.Get("AdminUsers.aspx");
				Assert.Contains("AdminEditUser.aspx?UserID=" + id + "\">" + user + "</a>", p.Html);
				Assert.Contains("class=\"sortable\"", p.Html);
				Assert.Contains("js/sorttable.js", p.Html);
				// The stored password of the listed user must not appear anywhere in the page's
				// HTML.
				Assert.DoesNotContain(Convert.ToString(Db.Scalar("SELECT Password FROM crmUsers WHERE UserID=@id", ("id", id))), p.Html);
			}
			finally { Crm.DeleteUser(user); }
		}

		[Fact]
		public void Users_are_imported_from_csv()
		{
			var b = Browser.SignIn();
			string ann = Name(Browser.Unique("ann")), bob = Name(Browser.Unique("bob"));
			// One user per CRLF line, no header row: first name, last name, email, user name,
			// password.
			var csv = "Ann,Smith," + ann + "@localhost," + ann + ",pwa\r\nBob,Jones," + bob + "@localhost," + bob + ",pwb\r\n";
			try
			{
				var p = b.Upload(b.Get("AdminUsers.aspx"), P + "btnUpload", P + "csvFile", "users.csv", Encoding.UTF8.GetBytes(csv));
				Assert.Contains(">" + ann + "</a>", p.Html);
				Assert.Contains(">" + bob + "</a>", p.Html);
				Assert.Equal("Ann", Db.Scalar("SELECT FirstName FROM crmUsers WHERE UserName=@u", ("u", ann)));
				Assert.Equal("Jones", Db.Scalar("SELECT LastName FROM crmUsers WHERE UserName=@u", ("u", bob)));
				Assert.True(CanSignIn(ann, "pwa"));
			}
			finally { Crm.DeleteUser(ann); Crm.DeleteUser(bob); }
		}

		[Fact]
		public void A_user_is_created()
		{
			var b = Browser.SignIn();
			string user = Name(Browser.Unique("new"));
			try
			{
				// "on" is what a ticked checkbox posts, so the new user is an administrator.
				var p = b.Submit(b.Get("AdminCreateUser.aspx"), P + "btnCreate", (P + "tbUsername", user), (P + "tbEmail", user + "@localhost"),
					(P + "tbFirstName", "Nina"), (P + "tbLastName", "New"), (P + "tbPassword", "secret"), (P + "cbAdmin", "on"));
				Assert.Equal(200, p.Status);
				Assert.Equal("Nina", Db.Scalar("SELECT FirstName FROM crmUsers WHERE UserName=@u", ("u", user)));
				Assert.True(Convert.ToBoolean(Db.Scalar("SELECT IsAdministrator FROM crmUsers WHERE UserName=@u", ("u", user))));
				Assert.True(CanSignIn(user, "secret"));

				// the same username again is refused with the reason
				p = b.Submit(b.Get("AdminCreateUser.aspx"), P + "btnCreate", (P + "tbUsername", user), (P + "tbEmail", "other@localhost"),
					(P + "tbPassword", "secret"));
				Assert.Contains("Username already taken", p.Html);
				// The refused second attempt adds no row. Convert.ToInt64 accepts whichever
				// integer type COUNT comes back as.
				Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmUsers WHERE UserName=@u", ("u", user))));
			}
			finally { Crm.DeleteUser(user); }
		}

		[Fact]
		public void A_user_is_edited()
		{
			var b = Browser.SignIn();
			string user = Name(Browser.Unique("edit"));
			int id = Crm.InsertUser(user);
			try
			{
				var edit = b.Get("AdminEditUser.aspx?UserID=" + id);
				// The edit page is pre-filled with the stored user name.
				Assert.Equal(user, edit.Form[P + "tbUsername"]);
				b.Submit(edit, P + "btnSave", (P + "tbFirstName", "Edna"), (P + "txPhone", "555-0199"), (P + "tbNotes", "a note"),
					(P + "cbIsAdmin", "on"));
				Assert.Equal("Edna", Db.Scalar("SELECT FirstName FROM crmUsers WHERE UserID=@id", ("id", id)));
				Assert.Equal("555-0199", Db.Scalar("SELECT Phone FROM crmUsers WHERE UserID=@id", ("id", id)));
				Assert.True(Convert.ToBoolean(Db.Scalar("SELECT IsAdministrator FROM crmUsers WHERE UserID=@id", ("id", id))));
			}
			finally { Crm.DeleteUser(user); }
		}

		[Fact]
		public void A_disabled_user_cannot_sign_in()
		{
			var b = Browser.SignIn();
			string user = Name(Browser.Unique("off"));
			int id = Crm.InsertUser(user);
			try
			{
				Assert.True(CanSignIn(user, "pw"));
				// Posting cbDisabled as "on" ticks the box; the user could sign in just before.
				b.Submit(b.Get("AdminEditUser.aspx?UserID=" + id), P + "btnSave", (P + "cbDisabled", "on"));
				Assert.True(Convert.ToBoolean(Db.Scalar("SELECT Disabled FROM crmUsers WHERE UserID=@id", ("id", id))));
				Assert.False(CanSignIn(user, "pw"));
			}
			finally { Crm.DeleteUser(user); }
		}

		[Fact]
		public void A_password_is_reset()
		{
			var b = Browser.SignIn();
			string user = Name(Browser.Unique("psw"));
			int id = Crm.InsertUser(user, "old");
			try
			{
				var edit = b.Get("AdminEditUser.aspx?UserID=" + id);
				var p = b.Submit(edit, P + "btnChangePassword", (P + "tbPass", "new1"), (P + "tbPassConfirm", "other"));
				Assert.DoesNotContain("The password has been changed.", p.Html);    // not confirmed: nothing changes
				Assert.True(CanSignIn(user, "old"));

				// Submits the same edit page again, not the reply to the first attempt.
				p = b.Submit(edit, P + "btnChangePassword", (P + "tbPass", "new1"), (P + "tbPassConfirm", "new1"));
				Assert.Contains("The password has been changed.", p.Html);
				Assert.False(CanSignIn(user, "old"));
				Assert.True(CanSignIn(user, "new1"));
			}
			finally { Crm.DeleteUser(user); }
		}

		[Fact]
		public void A_user_is_deleted_with_their_notes()
		{
			var b = Browser.SignIn();
			string user = Name(Browser.Unique("gone"));
			int id = Crm.InsertUser(user);
			// A comment written by the user is inserted directly, with InstanceID 0, so the test
			// can see that deleting the user removes it too.
			Db.Exec("INSERT INTO crmComments (InstanceID, UserID, Body, CommentType, CommentDate) VALUES (0, @u, 'by the leaver', 1, NOW())", ("u", id));
			try
			{
				var p = b.Submit(b.Get("AdminEditUser.aspx?UserID=" + id), P + "btnDelete");
				Assert.EndsWith("AdminUsers.aspx", p.Url);
				Assert.DoesNotContain(">" + user + "</a>", p.Html);
				Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmUsers WHERE UserID=@id", ("id", id))));
				Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM crmComments WHERE UserID=@id", ("id", id))));
			}
			finally
			{
				// Removes the comment even when the test failed before the delete ran.
				Db.Exec("DELETE FROM crmComments WHERE UserID=@id", ("id", id));
				Crm.DeleteUser(user);
			}
		}
	}
}

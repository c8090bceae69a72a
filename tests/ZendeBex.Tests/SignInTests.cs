/*
 * Tests the account pages: signing in and out, registration guarded by a setting and a picture
 * code, lost-password mail, profile and password edits, and who may see a user's email. Users get
 * names from the time of day down to milliseconds and are deleted in finally blocks. ReadCaptcha
 * reads the registration picture by redrawing every candidate character in each cell and keeping
 * the closest one. The registration test turns the admin setting off again when it ends, whatever
 * the outcome.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ZendeBex.Tests
{
	public class SignInTests
	{
		const string P = "ctl00$ContentPlaceHolder1$";

		// reads the picture of CaptchaImage.ashx: each character is drawn alone in its 24-pixel cell
		static string ReadCaptcha(byte[] png)
		{
			// The 62 candidates are tried in this order, and on a tie the earlier character wins,
			// because OrderBy is stable and First takes the lowest count.
			const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			using (var image = new Bitmap(new MemoryStream(png)))
			using (var font = new Font(FontFamily.GenericMonospace, 24, FontStyle.Bold, GraphicsUnit.Pixel))
			{
				var text = new StringBuilder();
				// Cells start at x 10 and step by 24 pixels while a whole cell fits 10 pixels from
				// the right edge. For a 160-pixel-wide image, the cells start at 10, 34, 58, 82
				// and 106; the next would end at 154, past 150, so five characters are read.
				for (int x0 = 10; x0 + 24 <= image.Width - 10; x0 += 24)
				{
					// Each candidate is drawn alone at the cell's position, 4 pixels down, on a
					// white canvas the size of the picture. It scores by the number of differing
					// pixels inside the cell, so the match depends on the picture using the same
					// font, size and offset.
					text.Append(chars.OrderBy(c =>
					{
						using (var glyph = new Bitmap(image.Width, image.Height))
						using (var g = Graphics.FromImage(glyph))
						{
							g.Clear(Color.White);
							g.DrawString(c.ToString(), font, Brushes.Black, x0, 4);
							int diff = 0;
							for (int x = x0; x < x0 + 24; x++)
								for (int y = 0; y < image.Height; y++)
									if (glyph.GetPixel(x, y).R != image.GetPixel(x, y).R) diff++;
							return diff;
						}
					}).First());
				}
				return text.ToString();
			}
		}

		[Fact]
		public void A_user_signs_in_and_out_and_a_wrong_password_is_refused()
		{
			var b = new Browser();
			var p = b.Get("Login.aspx");
			p = b.Submit(p, P + "btnLogin", (P + "tbUsername", "admin"), (P + "tbPassword", "wrong"));
			// A wrong password leaves the browser on the login page.
			Assert.Contains("Login.aspx", p.Url);

			p = b.Submit(p, P + "btnLogin", (P + "tbUsername", "admin"), (P + "tbPassword", "admin"));
			Assert.EndsWith("/Default.aspx", p.Url);
			Assert.Contains("Logout", p.Html);

			p = b.Get("Logout.aspx");
			Assert.Contains("Login.aspx", p.Url);
			// Once signed out, asking for the dashboard sends the browser back to the login page.
			Assert.Contains("Login.aspx", b.Get("Default.aspx").Url);
		}

		[Fact]
		public void Registration_works_only_when_allowed_and_with_the_code_of_the_picture()
		{
			var admin = Browser.SignIn();
			// The millisecond timestamp keeps names distinct between runs.
			string name = "reg" + DateTime.Now.ToString("HHmmssfff");
			try
			{
				admin.Submit(admin.Get("AdminSettings.aspx"), P + "btnSave", (P + "chkAllowUserRegistration", "on"));
				var b = new Browser();
				// With registration allowed, the login page links to the registration page.
				Assert.Contains("Register.aspx", b.Get("Login.aspx").Html);
				var p = b.Get("Register.aspx");
				(string, string)[] fields = { (P + "txUsername", name), (P + "txEmail", name + "@users.test"), (P + "tbFirstName", "Reg"),
					(P + "tbLastName", "Tester"), (P + "txPsw", "pw1"), (P + "txConfirmPsw", "pw1") };

				p = b.Submit(p, P + "btnRegister", fields.Concat(new[] { (P + "txImgCode", "0000") }).ToArray());
				Assert.Contains("does not match the picture", p.Html);
				// The wrong code must not create the user.
				Assert.Null(Db.Scalar("SELECT UserID FROM crmUsers WHERE UserName=@n", ("n", name)));

				// The picture is fetched through the same browser that posts the form, so its
				// cookies go with both requests.
				string code = ReadCaptcha(b.Download("CaptchaImage.ashx"));
				// The same page is kept so that the third submit can replay the form with the code
				// that was just used.
				var form = p;
				p = b.Submit(form, P + "btnRegister", fields.Concat(new[] { (P + "txImgCode", code) }).ToArray());
				Assert.EndsWith("/Default.aspx", p.Url);
				Assert.Contains(">" + name + "</a>", p.Html);
				// The password is compared as its MD5 in SQL, and the count comes back as a long,
				// hence 1L.
				Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM crmUsers WHERE UserName=@n AND Password=MD5('pw1')", ("n", name)));

				// the code is used up: sent again for another user, it is refused
				p = b.Submit(form, P + "btnRegister", fields.Concat(new[] { (P + "txImgCode", code), (P + "txUsername", name + "b"),
					(P + "txEmail", name + "b@users.test") }).ToArray());
				Assert.Contains("does not match the picture", p.Html);
				Assert.Null(Db.Scalar("SELECT UserID FROM crmUsers WHERE UserName=@n", ("n", name + "b")));

				admin.Submit(admin.Get("AdminSettings.aspx"), P + "btnSave", (P + "chkAllowUserRegistration", null));
				// With registration turned off, the registration page returns an empty body.
				Assert.Equal("", new Browser().Get("Register.aspx").Html.Trim());
			}
			finally
			{
				// Registration is turned off again and both possible users are deleted, even if
				// the test failed partway.
				admin.Submit(admin.Get("AdminSettings.aspx"), P + "btnSave", (P + "chkAllowUserRegistration", null));
				Crm.DeleteUser(name);
				Crm.DeleteUser(name + "b");
			}
		}

		[Fact]
		public void A_lost_password_is_replaced_by_a_mailed_one()
		{
			var admin = Browser.SignIn();
			admin.Submit(admin.Get("AdminSettings.aspx"), P + "btnSave", (P + "tbFrom", "crm@localhost.test"), (P + "tbSMTPServer", "127.0.0.1"), (P + "tbSMTPPort", "2525"));
			string name = "lost" + DateTime.Now.ToString("HHmmssfff");
			Crm.InsertUser(name, "old");
			try
			{
				var b = new Browser();
				var p = b.Submit(b.Get("LostPassword.aspx"), P + "btnSend", (P + "tbEmail", "nobody@users.test"));
				Assert.Contains("No user with this email", p.Html);

				p = b.Submit(b.Get("LostPassword.aspx"), P + "btnSend", (P + "tbEmail", name + "@users.test"));
				Assert.Contains("has been sent", p.Html);
				// The message is found by its To header.
				string mail = MailSink.WaitFor("To: " + name + "@users.test");
				Assert.NotNull(mail);
				// The body is taken as the text after the first blank line and decoded from
				// Base64.
				string body = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Split(mail, "\r?\n\r?\n")[1]));
				Assert.Contains("USERNAME:" + name, body);
				// Signing in with the mailed password shows that it replaced the old one.
				Browser.SignIn(name, Regex.Match(body, @"PASSWORD:(\w+)").Groups[1].Value);
			}
			finally
			{
				Crm.DeleteUser(name);
			}
		}

		[Fact]
		public void A_user_edits_the_profile_and_the_password()
		{
			string name = "prof" + DateTime.Now.ToString("HHmmssfff");
			Crm.InsertUser(name, "old");
			try
			{
				var b = Browser.SignIn(name, "old");
				var p = b.Get("EditProfile.aspx");
				// The profile form comes prefilled with the user's email.
				Assert.Equal(name + "@users.test", p.Form[P + "txEmail"]);
				p = b.Submit(p, P + "btnSave", (P + "txLocation", "Riga"), (P + "txPhone", "555"));
				Assert.Contains(">Done<", p.Html);
				p = b.Submit(p, P + "btnSave", (P + "txEmail", "admin@localhost"));
				// admin@localhost is the admin account's address, so using it is refused.
				Assert.Contains("email already taken", p.Html);

				b.Submit(b.Get("EditProfile.aspx"), P + "btnChangePsw", (P + "txPassword", "new"), (P + "txConfirmPsw", "new"));
				// One query confirms both the earlier location and phone save and the new
				// password.
				Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM crmUsers WHERE UserName=@n AND Location='Riga' AND Phone='555' AND Password=MD5('new')", ("n", name)));
				Browser.SignIn(name, "new");
			}
			finally
			{
				Crm.DeleteUser(name);
			}
		}

		[Fact]
		public void A_user_page_shows_the_email_to_admins_and_the_user_only()
		{
			string name = "view" + DateTime.Now.ToString("HHmmssfff");
			int id = Crm.InsertUser(name, "pw");
			try
			{
				// An admin sees the user's email, the edit link and the link to the user's
				// companies.
				var p = Browser.SignIn().Get("ViewUser.aspx?UserID=" + id);
				Assert.Contains(name + "@users.test", p.Html);
				Assert.Contains("AdminEditUser.aspx?UserID=" + id, p.Html);
				Assert.Contains("Companies.aspx?AssignedTo=" + id, p.Html);

				var b = Browser.SignIn(name, "pw");
				p = b.Get("ViewUser.aspx?UserID=" + Crm.AdminId);
				// Another user's page shows the email masked.
				Assert.Contains("******", p.Html);
				Assert.DoesNotContain("admin@localhost", p.Html);
				// With Current=1, a user's own page shows their email.
				Assert.Contains(name + "@users.test", b.Get("ViewUser.aspx?UserID=" + id + "&Current=1").Html);
			}
			finally
			{
				Crm.DeleteUser(name);
			}
		}
	}
}

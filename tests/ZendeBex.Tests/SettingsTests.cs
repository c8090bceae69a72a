/*
 * Tests the admin settings page by posting its form and reading the crmSettings row of instance 0.
 * SaveAndRestore posts the chosen fields, runs the caller's checks and then posts the original
 * values back. Other tests cover a rejected save and the design reset. All three tests share the
 * one settings row, so each test either restores it or leaves it unsaved.
 */
using System;
using System.Linq;
using Xunit;

namespace ZendeBex.Tests
{
	public class SettingsTests
	{
		const string P = "ctl00$ContentPlaceHolder1$";

		/// <summary>
		/// The column name is concatenated into the query, and only literals are passed.
		/// </summary>
		static object Setting(string column) => Db.Scalar("SELECT " + column + " FROM crmSettings WHERE InstanceID=0");

		// Saves the given fields on the settings page, then puts every field back as it was.
		static void SaveAndRestore(Action check, params (string name, string value)[] fields)
		{
			var b = Browser.SignIn();
			var before = b.Get("AdminSettings.aspx");
			try
			{
				var p = b.Submit(before, P + "btnSave", fields);
				Assert.Equal(200, p.Status);
				check();
			}
			finally
			{
				// Each field is restored to the value the first form carried. A field that form
				// lacked is sent as null.
				var restore = fields.Select(f => (f.name, before.Form.TryGetValue(f.name, out var v) ? v : null)).ToArray();
				// A freshly fetched page is posted, rather than the one before the save.
				b.Submit(b.Get("AdminSettings.aspx"), P + "btnSave", restore);
			}
		}

		[Fact]
		public void General_settings_are_saved()
		{
			SaveAndRestore(() =>
				{
					// The description text box is stored in the Title column.
					Assert.Equal("Test CRM", Setting("Title"));
					Assert.Equal(1234, Convert.ToInt32(Setting("MaxAttachSize")));
					Assert.Equal(2, Convert.ToInt32(Setting("ServerTimeOffset")));
					Assert.True(Convert.ToBoolean(Setting("AllowUserRegistration")));
					Assert.True(Convert.ToBoolean(Setting("ShowTagListAsMenu")));
					// The admin page's title is the saved description followed by "
					// Administration".
					Assert.Matches("<title>\\s*Test CRM Administration\\s*</title>", Browser.SignIn().Get("Admin.aspx").Html);
				},
				(P + "tbInstanceDescr", "Test CRM"), (P + "tbMaxAttachSize", "1234"), (P + "tbServerTimeOffset", "2"),
				(P + "chkAllowUserRegistration", "on"), (P + "cbShowTagListAsMenu", "on"));
		}

		[Fact]
		public void A_number_field_left_empty_stops_the_save_with_a_message()
		{
			var b = Browser.SignIn();
			// An empty number field is posted along with a title change. The title check below
			// shows that the whole save stops, not just the bad field.
			var p = b.Submit(b.Get("AdminSettings.aspx"), P + "btnSave", (P + "tbMaxAttachSize", ""), (P + "tbInstanceDescr", "Not saved"));
			Assert.Equal(200, p.Status);
			Assert.Contains("must be whole numbers. Nothing was saved.", p.Html);
			Assert.NotEqual("Not saved", Setting("Title"));
		}

		[Fact]
		public void The_design_is_reset_and_the_trial_locked_fields_stay_disabled()
		{
			var b = Browser.SignIn();
			var p = b.Get("AdminSettings.aspx");
			// In the demo, these inputs must be rendered with the disabled attribute.
			foreach (var id in new[] { "tbHeaderBGColor", "tbMenuBarBGColor", "fileLogo", "tbAutoLoginSharedSecret", "tbHDRootUrl", "tbHDSharedKey",
				"cbShowEntitiesToSubscribersOnly" })
				Assert.Matches("<input[^>]*name=\"" + System.Text.RegularExpressions.Regex.Escape(P + id) + "\"[^>]*disabled=\"disabled\"", p.Html);
			Assert.Contains("Design (disabled in demo)", p.Html);

			// The reset writes the default colours to the database, clears the logo, and shows the
			// defaults both in the form and in the inline CSS.
			p = b.Submit(p, P + "btnResetDesign");
			Assert.Equal("34383E", Setting("HeaderBGColor"));
			Assert.Equal("4C5B6B", Setting("MenuBarBGColor"));
			Assert.Null(Setting("LogoImage"));
			Assert.Equal("34383E", p.Form[P + "tbHeaderBGColor"]);
			Assert.Contains("#header { background-color: #34383E; }", p.Html);
		}
	}
}

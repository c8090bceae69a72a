/*
 * Loads the instance's stored settings into the form on the first request and writes them back
 * when Save is clicked. Page_Load runs on every request and locks some fields. FillControls runs
 * only on the first request or after a design reset, so posted edits are not overwritten. Save
 * checks every numeric box first and returns before anything is written if one fails; otherwise it
 * copies the controls into Settings, persists them with UpdateSettings and restarts the mail
 * checker. The SMTP and POP test buttons try a connection with the form's values and report the
 * result in divTestEmail.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    /// <summary>
    /// Each protected control field below is bound by name to the control with the same ID in the
    /// page markup.
    /// </summary>
    public class AdminSettings : CRMAdminPage
	{
		protected System.Web.UI.WebControls.Label lblsettings;
		protected System.Web.UI.WebControls.Button btnSaveTop;

		/// <summary>
		/// Shared message panel: the SMTP test, the POP test, a failed Save check and a taken
		/// instance name all write their text here.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlGenericControl divTestEmail;

		protected System.Web.UI.WebControls.Label lblDesign;
		protected System.Web.UI.WebControls.TextBox tbHeaderBGColor;
		protected System.Web.UI.WebControls.RegularExpressionValidator rgxvHeaderColor;
		protected System.Web.UI.WebControls.TextBox tbMenuBarBGColor;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
		protected System.Web.UI.WebControls.FileUpload fileLogo;
		protected System.Web.UI.WebControls.Button btnResetDesign;

		protected System.Web.UI.WebControls.TextBox tbInstanceDescr;
		/// <summary>
		/// This row and the domain row are hidden in Page_Load when CurrentInstanceID is zero.
		/// </summary>
		protected HtmlTableRow trInstanceName;
		protected System.Web.UI.WebControls.TextBox tbInstanceName;

		
		protected HtmlTableRow trInstanceDomain;
		protected System.Web.UI.WebControls.TextBox tbInstanceDomain;

        
		protected System.Web.UI.WebControls.Label lblVarious;
		protected System.Web.UI.WebControls.CheckBox chkAllowUserRegistration;
		protected System.Web.UI.WebControls.CheckBox cbShowTagListAsMenu;
		protected System.Web.UI.WebControls.CheckBox cbShowEntitiesToSubscribersOnly;
		protected System.Web.UI.WebControls.Label lblMaxAttachSize;
		protected System.Web.UI.WebControls.TextBox tbMaxAttachSize;
		protected System.Web.UI.WebControls.Label lblAutoLoginSharedSecret;
		protected System.Web.UI.WebControls.TextBox tbAutoLoginSharedSecret;
		protected System.Web.UI.WebControls.Label lblAutoLoginSharedSecretHelp;
		protected System.Web.UI.WebControls.Label lblServerTimeOffset;
		protected System.Web.UI.WebControls.TextBox tbServerTimeOffset;
		protected System.Web.UI.WebControls.Label Label1;

		protected System.Web.UI.HtmlControls.HtmlGenericControl divDefaultSMTP;
		protected System.Web.UI.WebControls.CheckBox cbUseDefaultSMTP;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected System.Web.UI.WebControls.TextBox tbFrom;
		protected System.Web.UI.WebControls.Label lblReplyTo;
		protected System.Web.UI.WebControls.TextBox tbReplyTo;
		protected System.Web.UI.WebControls.Label lblSMTPServer;
		protected System.Web.UI.WebControls.TextBox tbSMTPServer;
		protected System.Web.UI.WebControls.Label lblSMTPPort;
		protected System.Web.UI.WebControls.TextBox tbSMTPPort;
		protected System.Web.UI.WebControls.CheckBox cbSmtpAuth;
		protected System.Web.UI.WebControls.Label lblSMTPUser;
		protected System.Web.UI.WebControls.TextBox tbSMTPUser;
		protected System.Web.UI.WebControls.Label lblSMTPPassword;
		protected System.Web.UI.WebControls.TextBox tbSMTPPsw;
		protected System.Web.UI.WebControls.CheckBox cbSMTPUseSSL;
		protected System.Web.UI.WebControls.Button btnTestSMTP;
		/// <summary>
		/// Holds the recipient address for the SMTP test; btnTestSMTP_Click reads its posted value.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField hiddenTestEmail;

		protected System.Web.UI.WebControls.Label lblIncomingHandler;
		protected System.Web.UI.WebControls.Label lblIcomingPrompt;
		protected System.Web.UI.WebControls.CheckBox cbMailCheckerEnabled;
		protected System.Web.UI.WebControls.CheckBox cbMailCheckerAllowUnregisteredContacts;
		protected System.Web.UI.WebControls.Label lblInterval;
		/// <summary>
		/// The interval is shown and entered in minutes, while Settings stores seconds;
		/// FillControls and btnSave_Click convert between them.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox tbMailCheckerInterval;
		protected System.Web.UI.WebControls.Label lblPOPAddress;
		protected System.Web.UI.WebControls.TextBox tbPOPServer;
		protected System.Web.UI.WebControls.Label lblPOPPort;
		protected System.Web.UI.WebControls.TextBox tbPOPPort;
		protected System.Web.UI.WebControls.Label lblPOPLogin;
		protected System.Web.UI.WebControls.TextBox tbPOPLogin;
		protected System.Web.UI.WebControls.Label lblPOPPassword;
		protected System.Web.UI.WebControls.TextBox tbPOPPassword;
		protected System.Web.UI.WebControls.CheckBox cbMailCheckerUseSSL;
		protected System.Web.UI.WebControls.CheckBox cbMailCheckerIsImap;
		protected System.Web.UI.WebControls.Button btnTestPOP;

		protected System.Web.UI.WebControls.Label lblHDRootUrl;
		protected System.Web.UI.WebControls.TextBox tbHDRootUrl;
		protected System.Web.UI.WebControls.Label lblHDSharedKey;
		protected System.Web.UI.WebControls.TextBox tbHDSharedKey;

		protected System.Web.UI.WebControls.Button btnSave;



		#region PageLoad

		/// <summary>
		/// Runs on every request, including postbacks, so the locks below are applied again before
		/// any click handler runs.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			lblDesign.Text += " (disabled in demo)";
			tbAutoLoginSharedSecret.Enabled = false;
			tbHDSharedKey.Enabled = false;
			tbHDRootUrl.Enabled = false;
			cbShowEntitiesToSubscribersOnly.Enabled = false;

			// One condition drives three controls. The default-SMTP option and the instance name
			// and domain rows appear only for a non-zero instance ID, matching the checks in
			// FillControls and btnSave_Click.
			divDefaultSMTP.Visible = trInstanceName.Visible = trInstanceDomain.Visible = Instance.CurrentInstanceID != 0;

			// Filling only on the first request keeps the values the user posted; refilling on a
			// postback would replace them before the click handlers read the controls.
			if (!IsPostBack) FillControls();
		}

		/// <summary>
		/// Copies each stored setting into its control; btnResetDesign_Click also calls it to
		/// refresh the form after a reset.
		/// </summary>
		private void FillControls()
		{
			chkAllowUserRegistration.Checked = Settings.AllowUserRegistration;
			cbSmtpAuth.Checked = Settings.SMTPAuth;
			tbFrom.Text = Settings.FromAddress;
			tbSMTPServer.Text = Settings.SMTPServer;
			tbSMTPUser.Text = Settings.SMTPUser;
			tbSMTPPsw.Text = Settings.SMTPPassword;
			tbSMTPPort.Text = Settings.SMTPPort.ToString();

			cbSMTPUseSSL.Checked = Settings.SMTPUseSSL;

			tbMaxAttachSize.Text = Settings.MaxAttachSize.ToString();

			tbHeaderBGColor.Text = Settings.HeaderBGColor;
			tbMenuBarBGColor.Text = Settings.MenuBarBGColor;

			cbUseDefaultSMTP.Checked = Settings.UseDefaultSmtp;

			tbServerTimeOffset.Text = Settings.ServerTimeOffset.ToString();

			// Seconds become whole minutes, and anything under 60 seconds shows as 1. For example
			// 300 shows 5, 90 shows 1 through integer division, and 30 shows 1.
			var interval = Settings.MailCheckerInterval < 60 ? 1 : Settings.MailCheckerInterval / 60;
			tbMailCheckerInterval.Text = interval.ToString();

			cbMailCheckerEnabled.Checked = Settings.MailCheckerEnabled;
			tbPOPServer.Text = Settings.MailCheckerPOPServer;
			tbPOPPort.Text = Settings.MailCheckerPOPPort.ToString();
			tbPOPLogin.Text = Settings.MailCheckerPOPLogin;
			tbPOPPassword.Text = Settings.MailCheckerPOPPassword;
			cbMailCheckerUseSSL.Checked = Settings.MailCheckerUseSSL;
			cbShowTagListAsMenu.Checked = Settings.ShowTagListAsMenu;

			tbAutoLoginSharedSecret.Text = Settings.AutoLoginSharedSecret;

			tbInstanceDescr.Text = Settings.Title;

			cbMailCheckerIsImap.Checked = Settings.MailCheckerIsImap;

			tbReplyTo.Text = Settings.ReplyToAddress;

			tbHDRootUrl.Text = Settings.HDRootUrl;
			tbHDSharedKey.Text = Settings.HDSharedKey;

			cbShowEntitiesToSubscribersOnly.Checked = Settings.ShowEntitiesToSubscribersOnly;
			cbMailCheckerAllowUnregisteredContacts.Checked = Settings.MailCheckerAllowUnregisteredContacts;

			// The instance name and domain apply only to a non-zero instance ID, the same
			// condition that hides their rows in Page_Load.
			if (Instance.CurrentInstanceID != 0)
			{
				tbInstanceName.Text = Instance.CurrentInstanceName;
				tbInstanceDomain.Text = Instance.GetInstanceCustomDomain(Instance.CurrentInstanceID);
			}
		}
		#endregion

		/// <summary>
		/// Checks the numbers, assigns the form's values to Settings, persists them once, restarts
		/// the mail checker and redirects if the instance name changed.
		/// </summary>
		protected void btnSave_Click(object sender, System.EventArgs e)
		{
			int number;
			// Every box later passed to int.Parse is checked here, so those Parse calls get text
			// already known to parse; number is only a scratch target. The SMTP port is checked
			// only when the custom SMTP fields will be saved.
			if (!int.TryParse(tbMaxAttachSize.Text, out number) || !int.TryParse(tbServerTimeOffset.Text, out number) || !int.TryParse(tbMailCheckerInterval.Text, out number)
				|| !int.TryParse(tbPOPPort.Text, out number) || (!cbUseDefaultSMTP.Checked && !int.TryParse(tbSMTPPort.Text, out number)))
			{
				// Returns before any Settings field is assigned, so one bad number leaves all
				// stored settings unchanged.
				divTestEmail.Visible = true;
				divTestEmail.InnerHtml = "Sizes, offsets, intervals and ports must be whole numbers. Nothing was saved.";
				return;
			}

			Settings.AllowUserRegistration = chkAllowUserRegistration.Checked;

			Settings.MaxAttachSize = int.Parse(tbMaxAttachSize.Text);

			Settings.ShowTagListAsMenu = cbShowTagListAsMenu.Checked;

			bool reloadNeeded = false;

			if (Instance.CurrentInstanceID != 0)
			{
				// The new name is applied only if the availability check passes. Otherwise a
				// message is written and the rest of the save still runs, including the domain.
				if (Instance.CheckInstanceNameAvailability(tbInstanceName.Text))
				{
					// A redirect is needed only when the name really changes, because the final
					// redirect builds the URL from the instance name.
					reloadNeeded = (Instance.CurrentInstanceName != tbInstanceName.Text);

					Instance.CurrentInstanceName = tbInstanceName.Text;
				}
				else
					divTestEmail.InnerHtml = "That instance name is already taken";

				Instance.SetInstanceCustomDomain(Instance.CurrentInstanceID, tbInstanceDomain.Text);
			}

			// Default SMTP can be on only for a non-zero instance; for instance 0 the flag is
			// stored as false even when the box is checked.
			Settings.UseDefaultSmtp = cbUseDefaultSMTP.Checked && Instance.CurrentInstanceID != 0;
			// When default SMTP is chosen the custom SMTP fields are not assigned, so their stored
			// values stay as they were.
			if (!cbUseDefaultSMTP.Checked)
			{
				Settings.FromAddress = tbFrom.Text;
				Settings.SMTPServer = tbSMTPServer.Text.Trim();
				Settings.SMTPAuth = cbSmtpAuth.Checked;
				Settings.SMTPUser = tbSMTPUser.Text.Trim();
				Settings.SMTPPassword = tbSMTPPsw.Text.Trim();
				Settings.SMTPPort = int.Parse(tbSMTPPort.Text);
				Settings.SMTPUseSSL = cbSMTPUseSSL.Checked;
			}

			Settings.Title = tbInstanceDescr.Text;

			Settings.ServerTimeOffset = int.Parse(tbServerTimeOffset.Text);

			Settings.MailCheckerEnabled = cbMailCheckerEnabled.Checked;
			Settings.MailCheckerAllowUnregisteredContacts = cbMailCheckerAllowUnregisteredContacts.Checked;
			// Minutes back to seconds: 5 becomes 300, and because of Math.Abs an entry of -5 is
			// also stored as 300.
			Settings.MailCheckerInterval = Math.Abs(int.Parse(tbMailCheckerInterval.Text)*60);//to seconds
			Settings.MailCheckerPOPServer = tbPOPServer.Text.Trim();
			Settings.MailCheckerPOPLogin = tbPOPLogin.Text.Trim();
			Settings.MailCheckerPOPPassword = tbPOPPassword.Text.Trim();
			Settings.MailCheckerUseSSL = cbMailCheckerUseSSL.Checked;
			Settings.MailCheckerPOPPort = int.Parse(tbPOPPort.Text);
			Settings.MailCheckerIsImap = cbMailCheckerIsImap.Checked;

			Settings.ReplyToAddress = tbReplyTo.Text;

			// Persists every value assigned above in a single call.
			Settings.UpdateSettings();

			// Runs after UpdateSettings, so the mail-checker values are already saved when it is
			// called.
			MailChecker.StartMailChecker();

			// After a rename the page reloads at the URL built from the new name; the true
			// argument ends the current response.
			if (reloadNeeded) Response.Redirect(Instance.GetInstanceUrlByName(Instance.CurrentInstanceName) + "/AdminSettings.aspx", true);
		}

		/// <summary>
		/// Assigns the posted SMTP fields to Settings without calling UpdateSettings, sends a test
		/// message through SendMail, then reports success or the exception text.
		/// </summary>
		protected void btnTestSMTP_Click(object sender, System.EventArgs e)
		{
			divTestEmail.Visible = true;
			divTestEmail.InnerHtml = "Sending test email to 'info@crm-vendor.example'...<br>";

			var testingEmail = hiddenTestEmail.Value;

			int port;
			// The port is checked only when the custom SMTP fields will be used, so the int.Parse
			// call below gets text already known to parse.
			if (!cbUseDefaultSMTP.Checked && !int.TryParse(tbSMTPPort.Text, out port))
			{
				divTestEmail.InnerHtml = "The port must be a whole number.";
				return;
			}

			// Unlike btnSave_Click, this assigns the checkbox value directly, without the
			// instance-ID condition.
			Settings.UseDefaultSmtp = cbUseDefaultSMTP.Checked;
			if (!cbUseDefaultSMTP.Checked)
			{
				Settings.FromAddress = tbFrom.Text;
				Settings.SMTPServer = tbSMTPServer.Text.Trim();
				Settings.SMTPAuth = cbSmtpAuth.Checked;
				Settings.SMTPUser = tbSMTPUser.Text.Trim();
				Settings.SMTPPassword = tbSMTPPsw.Text.Trim();
				Settings.SMTPPort = int.Parse(tbSMTPPort.Text);
				Settings.SMTPUseSSL = cbSMTPUseSSL.Checked;
			}

			divTestEmail.Visible = true;
			// The recipient comes from the hidden field and is HTML-encoded before it is placed in
			// the panel's markup.
			divTestEmail.InnerHtml = string.Format("Sending test email to '{0}'...<br>", HttpUtility.HtmlEncode(testingEmail));

			try
			{
				// Sends to the single address from the hidden field; any exception is caught below
				// and shown in the panel instead of failing the page.
				SendMail.Send(new[] { testingEmail }, "test", "test", null, null, Instance.CurrentInstanceID, true, null, false);
				divTestEmail.InnerHtml += "Email sent successfully!";
			}
			catch (Exception ex)
			{
				divTestEmail.InnerHtml += "<b>ERROR sending email</b>:<br><br>";
				// The full exception text is HTML-encoded so that any markup in it is shown as
				// plain text.
				divTestEmail.InnerHtml += HttpUtility.HtmlEncode(ex.ToString());
			}
		}

		/// <summary>
		/// Clears the logo, restores the two header colors, saves, and then refills the form so the
		/// boxes show the reset values.
		/// </summary>
		protected void btnResetDesign_Click(object sender, System.EventArgs e)
		{
			Settings.LogoImage = null;
			Settings.HeaderBGColor = "34383E";
			Settings.MenuBarBGColor = "4C5B6B";
			Settings.UpdateSettings();

			// FillControls reloads every control from Settings, so unsaved edits elsewhere on the
			// form are also discarded.
			FillControls();
		}

		/// <summary>
		/// Tests with the values typed into the form, not the stored ones, and picks IMAP or POP3
		/// from the checkbox; nothing is saved.
		/// </summary>
		protected void btnTestPOP_Click(object sender, System.EventArgs e)
		{
			divTestEmail.Visible = true;
			divTestEmail.InnerHtml = "Connecting to the mail server...<br>";

			try
			{
				if (cbMailCheckerIsImap.Checked)
					EmailProcessingHelpers.TestImap(tbPOPServer.Text, int.Parse(tbPOPPort.Text), tbPOPLogin.Text, tbPOPPassword.Text, cbMailCheckerUseSSL.Checked);
				else
					EmailProcessingHelpers.TestPop3(tbPOPServer.Text, int.Parse(tbPOPPort.Text), tbPOPLogin.Text, tbPOPPassword.Text, cbMailCheckerUseSSL.Checked);
				
				divTestEmail.InnerHtml += "Success!";

			}
			catch (Exception ex)
			{
				divTestEmail.InnerHtml += "<b>ERROR connecting to POP server</b>:<br><br>";
				divTestEmail.InnerHtml += HttpUtility.HtmlEncode(ex.ToString());
			}
		}

		/// <summary>
		/// Runs after the click handlers, so these values reflect Settings after any save or test.
		/// Setting the value attribute directly puts the stored passwords into the two rendered
		/// inputs.
		/// </summary>
		protected void Page_PreRender(object sender, System.EventArgs e)
		{
			tbPOPPassword.Attributes["value"] = Settings.MailCheckerPOPPassword;
			tbSMTPPsw.Attributes["value"] = Settings.SMTPPassword;
		}
	}
}

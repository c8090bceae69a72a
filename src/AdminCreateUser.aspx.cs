/*
 * Lets an administrator create a user account and set its admin flag. Page_Load sends non-admins
 * to Default.aspx and records whether the request uses Windows authentication. That flag both
 * hides the password row and relaxes the password check in btnCreate_Click.
 */
namespace ZendeBex
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Security.Principal;
	using System.Data.SqlClient;
	using ZendeBex.BusinessLayer;
	using NorviNix;

	public class AdminCreateUser : CRMAdminPage
	{
		private bool _isWindowsAuthentication;
		#region User Interface Controls

		protected Label lblUsers, lblCreate;
		protected Label lblCreateUser;
		protected Label lblUsername;
		protected TextBox tbUsername;
		protected Label lblEmail;
		protected TextBox tbEmail;
		protected Label lblFirstname;
		protected TextBox tbFirstName;
		protected Label lblLastName;
		protected TextBox tbLastName;
		protected HtmlTableRow trPsw;
		protected Label lblPsw;
		protected TextBox tbPassword;
		protected HtmlTableCell tbAdmin;
		protected CheckBox cbAdmin;
		protected Button btnCreate;

		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!IsAdmin)
			{
				Response.Redirect("Default.aspx", true);
				return;
			}

			_isWindowsAuthentication = User is WindowsPrincipal;

			tbAdmin.Visible = IsAdmin;
			trPsw.Visible = !_isWindowsAuthentication;
		}

		protected void btnCreate_Click(object sender, System.EventArgs e)
		{
			// Email and username must be non-empty, and so must the password unless Windows
			// authentication is in use; otherwise the click does nothing and shows no message.
			if (tbEmail.Text.Length > 0 && ((tbPassword.Text.Length > 0) || _isWindowsAuthentication) && tbUsername.Text.Length > 0)
			{
				try
				{
					// The value AddNewUser returns is handed straight to SetIsAdministrator
					// together with the checkbox state.
					BusinessLayer.User.SetIsAdministrator(BusinessLayer.User.AddNewUser(tbUsername.Text, tbPassword.Text, tbEmail.Text, tbFirstName.Text, tbLastName.Text, "", "", Instance.CurrentInstanceID), cbAdmin.Checked);
				}
				catch (ArgumentException ex)
				{
					// An ArgumentException from either call becomes the whole response body, as
					// plain message text.
					Response.Write(ex.Message);
					Response.End();
					return;
				}
			}
		}
	}
}

/*
 * Lets the signed-in user edit their own profile and change their password. On the first load
 * GetInfo copies that user's crmUsers row into the text boxes. Save sends all the profile fields
 * back in one update, and it reports a duplicate email in lblResult. Changing the password is a
 * separate button that validates nothing beyond a simple match check.
 */
namespace ZendeBex
{
	using System;
	using ZendeBex.BusinessLayer;
	using System.Web.UI.WebControls;
	using System.Data.SqlClient;

	public class EditProfile : CRMPage
	{
		protected Label lblResult;
		protected Label lblUsername;
		protected RequiredFieldValidator reqUsername;
		protected TextBox txUsername;
		protected Label lblEmail;
		protected RequiredFieldValidator reqEmail;
		protected TextBox txEmail;
		protected Label lblFirstName;
		protected TextBox txFirstName;
		protected Label lblLastName;
		protected TextBox txLastName;
		protected Label lblPhone;
		protected TextBox txPhone;
		protected Label lblLocation;
		protected TextBox txLocation;
		protected TextBox tbEmailSignature;
		protected Button btnSave;
		protected Label lblNewPsw;
		protected RequiredFieldValidator reqPassword;
		protected TextBox txPassword;
		protected Label lblConfPsw;
		protected RequiredFieldValidator reqConfPsw;
		protected TextBox txConfirmPsw;
		protected Button btnChangePsw;

		protected void Page_Load(Object sender, EventArgs e)
		{
			if (!IsPostBack)
				GetInfo();
		}

		private void GetInfo()
		{
			// The row is chosen by CurrentUserID alone; if no row exists, the fields stay empty.
			Cmd.CommandText = "SELECT * FROM crmUsers WHERE UserID=@UserID";
			Cmd.Parameters.Clear();
			Cmd.Parameters.AddWithValue("@UserID", CurrentUserID);

			Cn.Open();
			SqlDataReader reader = Cmd.ExecuteReader();
			if (reader.Read())
			{
				txEmail.Text = reader["Email"].ToString();
				txUsername.Text = reader["UserName"].ToString();
				txFirstName.Text = reader["FirstName"].ToString();
				txLastName.Text = reader["LastName"].ToString();				
				txLocation.Text = reader["Location"].ToString();
				txPhone.Text = reader["Phone"].ToString();
				tbEmailSignature.Text = reader["EmailSignature"].ToString();
			}
			Cn.Close();
		}

		protected void btnChangePsw_Click(Object sender, EventArgs e)
		{
			// The password changes only when it is non-empty and equals the confirmation;
			// otherwise nothing happens and no message is shown.
			if (txPassword.Text != "" && txPassword.Text == txConfirmPsw.Text)
			{
				ZendeBex.BusinessLayer.User.UpdatePassword(CurrentUserID, txPassword.Text);
			}
		}

		protected void btnSave_Click(Object sender, EventArgs e)
		{
			// If any validator on the page failed, nothing is saved and lblResult stays hidden.
			if (!IsValid)
				return;

			try
			{
				ZendeBex.BusinessLayer.User.UpdateUser(CurrentUserID, txUsername.Text, txEmail.Text,txFirstName.Text, txLastName.Text,
					null, txPhone.Text, txLocation.Text,null, tbEmailSignature.Text);
				lblResult.Text = "Done";
			}
			catch (User.EmailAlreadyTakenException)
			{
				lblResult.Text = "email already taken";
			}

			// The result label is shown after both success and the duplicate-email case.
			lblResult.Visible = true;
		}
	}
}

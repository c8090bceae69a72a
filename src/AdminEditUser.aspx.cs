/*
 * Edits one user, chosen by the UserID query value. It loads the user row into the form, saves the
 * profile and admin flag, changes the password, and deletes the user together with related rows.
 * Under Windows authentication it can also refill profile fields from Active Directory. Page_Load
 * fills the form only on the first request, so later postbacks read what the administrator typed.
 * GetInfo runs again after the directory sync to show the stored result.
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

	public class AdminEditUser : CRMAdminPage
	{
		private int _editedUserID;

		#region User Interface Controls

		protected Label lblUsers, lblCreate;
		protected Label lblEditUser2;
		protected HtmlAnchor lnkUser;
		protected Label lblUsername;
		protected TextBox tbUsername;
		protected Label lblEmail;
		protected TextBox tbEmail;
		protected Label lblFirstName;
		protected TextBox tbFirstName;
		protected Label lblLastName;
		protected TextBox tbLastName;
		protected Label lblPhone;
		protected TextBox txPhone;
		protected Label lblLocation;
		protected TextBox txLocation;
		protected TextBox tbEmailSignature;
		protected Label lblNotes;
		protected TextBox tbNotes;
		protected CheckBox cbIsAdmin;
		protected CheckBox cbDisabled;
		protected Button btnSave;
		protected Button btnDelete;
        protected Button btnADSync;
		protected TextBox tbPass;
		protected TextBox tbPassConfirm;
		protected Button btnChangePassword;
		protected Label lblPswResult;

		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
			//get the ID of the edited user
			try
			{
				// A missing or non-numeric ID ends the response with a short message instead of an
				// exception page.
				_editedUserID = int.Parse(Request.QueryString["UserID"]);
			}
			catch
			{
				Response.Write("invalid user ID");
				Response.End();
				return;
			}

			// The directory sync button only appears for Windows principals.
			btnADSync.Visible = (Page.User is WindowsPrincipal);

			if (!IsPostBack)
			{
				// The confirm dialogs are attached on the first request only.
				btnDelete.Attributes.Add("onclick", "return confirm('Are you sure you want to delete the user?');");
				btnChangePassword.Attributes.Add("onclick", "return confirm('Are you sure you want to change the password?');");

				//get current user info
				GetInfo();
			}
		}

		protected void btnChangePassword_Click(object sender, System.EventArgs e)
		{
			// Uses the non-short-circuit |, so both tests run; mismatched or empty entries return
			// silently and lblPswResult stays hidden.
			if (tbPass.Text != tbPassConfirm.Text | tbPass.Text == "")
				return;

			BusinessLayer.User.UpdatePassword(_editedUserID, tbPass.Text);
			lblPswResult.Visible = true;
		}

		private void GetInfo()
		{
			// Uses the shared Cmd and Cn; with no matching row the form fields and the user link
			// are left unchanged.
			Cmd.CommandText = "SELECT * FROM crmUsers WHERE UserID=" + _editedUserID;
			Cn.Open();
			SqlDataReader reader = Cmd.ExecuteReader();

			if (reader.Read())
			{
				tbUsername.Text = lnkUser.InnerText = reader["UserName"].ToString();
				tbEmail.Text = reader["Email"].ToString();
				tbFirstName.Text = reader["FirstName"].ToString();
				tbLastName.Text = reader["LastName"].ToString();
				tbNotes.Text = reader["Notes"].ToString();
				txLocation.Text = reader["Location"].ToString();
				txPhone.Text = reader["Phone"].ToString();
				// These casts need non-null bit columns; a DBNull value throws
				// InvalidCastException.
				cbIsAdmin.Checked = (bool)reader["IsAdministrator"];
				cbDisabled.Checked = (bool)reader["Disabled"];
				tbEmailSignature.Text = reader["EmailSignature"].ToString();
				lnkUser.HRef = "ViewUser.aspx?UserID=" + _editedUserID;
			}
			Cn.Close();
		}

		protected void btnDelete_Click(object sender, System.EventArgs e)
		{
			// Clears any parameters a previous use of the shared Cmd may have left, since these
			// deletes take none.
			Cmd.Parameters.Clear();
			Cn.Open();
			SqlTransaction transaction = Cn.BeginTransaction();
			Cmd.Transaction = transaction;

			try
			{
				// Attachments go first because their filter reads crmComments, whose rows are
				// deleted next; crmUsers is deleted last, after the other nine deletes.
				Cmd.CommandText = "DELETE FROM crmFileAttachments WHERE CommentID IN (SELECT CommentID FROM crmComments WHERE UserID=" + _editedUserID + ")";
				Cmd.ExecuteNonQuery();

				Cmd.CommandText = "DELETE FROM crmComments WHERE UserID=" + _editedUserID;
				Cmd.ExecuteNonQuery();

				Cmd.CommandText = "DELETE FROM crmTasks WHERE UserID=" + _editedUserID;
				Cmd.ExecuteNonQuery();

				Cmd.CommandText = "DELETE FROM crmContactViewHistory WHERE UserID=" + _editedUserID;
				Cmd.ExecuteNonQuery();

				Cmd.CommandText = "DELETE FROM crmCompanyViewHistory WHERE UserID=" + _editedUserID;
				Cmd.ExecuteNonQuery();

				Cmd.CommandText = "DELETE FROM crmProjectViewHistory WHERE UserID=" + _editedUserID;
				Cmd.ExecuteNonQuery();

				Cmd.CommandText = "DELETE FROM crmCompanySubscribers WHERE UserID=" + _editedUserID;
				Cmd.ExecuteNonQuery();

				Cmd.CommandText = "DELETE FROM crmContactSubscribers WHERE UserID=" + _editedUserID;
				Cmd.ExecuteNonQuery();

				Cmd.CommandText = "DELETE FROM crmProjectSubscribers WHERE UserID=" + _editedUserID;
				Cmd.ExecuteNonQuery();

				Cmd.CommandText = "DELETE FROM crmUsers WHERE UserID=" + _editedUserID;
				Cmd.ExecuteNonQuery();

				transaction.Commit();
			}
			catch
			{
				// Any failure rolls back all ten deletes, so the user keeps every related row.
				transaction.Rollback();
			}
			finally
			{
				Cn.Close();
				// Runs after a commit or a rollback alike, so a failed delete still lands on the
				// user list with no message.
				Response.Redirect("AdminUsers.aspx", true);
			}
		}

        protected void btnADSync_Click(object sender, EventArgs e)
        {
            string UserFirstName;
            string UserLastName;
            string UserEmail;
            string UserPhone;
            string UserLocation;
            string UserSid;
            string UserCommonName;
            byte[] objectGUID;

            // Looks the user up by the username text box as posted, which may differ from the
            // stored name if it was edited.
            ADUtils.GetUserPropertiesFromAD(tbUsername.Text, out UserEmail, out UserFirstName, out UserLastName, out UserPhone, out UserLocation, out UserSid, out UserCommonName, out objectGUID);
            
            // Null goes in the positions where btnSave_Click passes the notes, the disabled flag
            // and the signature.
            BusinessLayer.User.UpdateUser(_editedUserID, tbUsername.Text, UserEmail, UserFirstName, UserLastName, null, UserPhone, UserLocation, null, null);
            GetInfo();
        }

		protected void btnSave_Click(object sender, System.EventArgs e)
		{
			BusinessLayer.User.UpdateUser(_editedUserID, tbUsername.Text, tbEmail.Text, tbFirstName.Text, tbLastName.Text, tbNotes.Text, txPhone.Text, txLocation.Text, cbDisabled.Checked, tbEmailSignature.Text);
			// The admin flag is written by a second call, after the profile update.
			BusinessLayer.User.SetIsAdministrator(_editedUserID, cbIsAdmin.Checked);
		}
	}
}

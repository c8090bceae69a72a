/*
 * Resets a forgotten password: it looks up a user of the current instance by the entered email,
 * then emails that user's name, a new 6-character random password and a login link. After the mail
 * it saves that password. An unknown email shows the not-found label instead.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public class LostPassword : CRMPage
    {
        protected Label lblEmail;
        protected TextBox tbEmail;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Label lblNotFound;
        protected Button btnSend;
        protected Label lblReturn;
        protected Label lblResult;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void btnSend_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid) return;

            Cmd.CommandText = "SELECT UserName, UserID FROM crmUsers WHERE Email=@Email AND InstanceID=@InstanceID";
            Cmd.Parameters.AddWithValue("@Email", tbEmail.Text);
            Cmd.Parameters.AddWithValue("@InstanceID", Instance.CurrentInstanceID);
            Cn.Open();
            SqlDataReader r = Cmd.ExecuteReader();
            if (r.Read())
            {
                string newPassword = NorviNix.CryptoUtils.GenerateRandomCode(6);
                // The login link is the current URL in lowercase with lostpassword.aspx replaced,
                // so /CRM/LostPassword.aspx becomes /crm/Login.aspx.
                SendMail.Send(new[] { tbEmail.Text }, "CRM password recovery",
                    String.Format("You or someone else has requested ZendeBex password reminder.\r\n\r\nUSERNAME:{0}\r\nPASSWORD:{1}\r\n\r\nLogin here: {2}", r["UserName"], newPassword,
                        Request.Url.ToString().ToLower().Replace("lostpassword.aspx", "Login.aspx")), null, null);
                // The password is stored only after the mail call returns, so a send that throws
                // leaves the old password in place.
                ZendeBex.BusinessLayer.User.UpdatePassword(Convert.ToInt32(r["UserID"]), newPassword);

                lblResult.Visible = true;
            }
            else
                lblNotFound.Visible = true;
            r.Close();

            Cn.Close();
        }
    }
}

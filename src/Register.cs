/*
 * Lets a visitor create an account when registration is enabled, and ends the response otherwise.
 * A GET stores a six-character code in session. The button checks required fields, then the
 * password match, then that code, and stops at the first failure. Otherwise it creates the user in
 * the current instance, signs them in and redirects.
 */
using System;
using NorviNix;
using System.DirectoryServices;
using ZendeBex.BusinessLayer;
using System.Web.Security;

namespace ZendeBex
{
	public partial class Register : CRMPage
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!Settings.AllowUserRegistration)
			{
				Response.End();
				return;
			}

			if (!IsPostBack)
				Session["CaptchaImageText"]=CryptoUtils.GenerateRandomCode(6);
		}
		
		protected void btnRegister_Click(object sender, EventArgs e)
		{
			this.lblErrPsw.Visible=false;
			this.lblErrReq.Visible=false;
			this.lblErrUnameTaken.Visible=false;
			this.lblSuccess.Visible=false;
			this.lblErrWrongCode.Visible=false;

			// Only emptiness is checked on trimmed text; the values are passed on untrimmed.
			if (txUsername.Text.Trim()=="" || txEmail.Text.Trim()=="" || txPsw.Text.Trim()=="" || txConfirmPsw.Text.Trim()=="")
			{
				this.lblErrReq.Visible=true;
				return;
			}

			else if (txPsw.Text.Trim()!=txConfirmPsw.Text.Trim())
			{
				this.lblErrPsw.Visible=true;
				return;
			}
			else if (txImgCode.Text.Trim()!=(string)Session["CaptchaImageText"])
			{
				lblErrWrongCode.Visible=true;
				// A fresh code after each wrong guess means the same code cannot be retried.
				Session["CaptchaImageText"]=CryptoUtils.GenerateRandomCode(6);
				return;
			}

			//a solved code is good for one registration only
			Session["CaptchaImageText"]=CryptoUtils.GenerateRandomCode(6);

			try
			{
				// The empty strings fill two optional arguments that this form does not collect.
				BusinessLayer.User.AddNewUser(txUsername.Text, txPsw.Text, txEmail.Text, tbFirstName.Text, tbLastName.Text,"","",NorviNix.Instance.CurrentInstanceID);
			}
			catch (ArgumentException )//user already exists
			{
				lblErrUnameTaken.Visible=true;
				return;
			}

			// The cookie is not persistent, so it lasts only for the browser session.
			FormsAuthentication.SetAuthCookie(txUsername.Text, false);

			Response.Redirect("Default.aspx", true);
		}
	}
}

/*
 * Signs users in against crmUsers for the current instance and throttles repeated failures per
 * session. A click validates the form and stops if the instance has expired or the throttle trips.
 * It then looks up an enabled user whose stored password matches either the typed text or its MD5
 * hash. Success clears the counters, stores the user id and issues a forms cookie before
 * redirecting; failure increments InvalidLogins. The static helpers share the LastTry and
 * InvalidLogins session values.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Web;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public class Login : CRMPage
    {
        protected HtmlGenericControl spanTitle;
        protected Label lblTitle;
        protected Label lblUsername;
        protected TextBox tbUsername;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Label lblPassword;
        protected TextBox tbPassword;
        protected CheckBox cbRememberMe;
        protected Button btnLogin;
        protected HtmlTableRow trRegister;
        protected Label lblNoAccount;
        protected Label lblRegister;
        protected Label lblLostPsw;
        protected Label lblReminder;

        protected void Page_Load(object sender, EventArgs e)
        {
            trRegister.Visible = ZendeBex.BusinessLayer.Settings.AllowUserRegistration;
            spanTitle.InnerHtml = ZendeBex.BusinessLayer.Settings.Title;

            //autofocus
            var script = "<script type=\"text/javascript\">try { document.getElementById(\"" + tbUsername.ClientID + "\").focus(); } catch (e) { }</script>";
            ClientScript.RegisterStartupScript(GetType(), "focusInputs", script);
        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid) return;

            if (Instance.IsCurrentInstanceExpired()) return;

            if (IsBruteForce(Context))
                return;

            Cn.Open();
            // The shared command is reused, so earlier parameters are cleared before these are
            // added.
            Cmd.Parameters.Clear();

            Cmd.CommandText = "SELECT UserID FROM crmUsers WHERE UserName=@UserName and (Password=@Password or Password=@MD5Password) and InstanceID=@InstanceID and Disabled=0";
            
            Cmd.Parameters.AddWithValue("@UserName", tbUsername.Text);
            Cmd.Parameters.AddWithValue("@Password", tbPassword.Text); //legacy, login w/o MD5
            Cmd.Parameters.AddWithValue("@MD5Password", CryptoUtils.MD5Hash(tbPassword.Text));
            Cmd.Parameters.AddWithValue("@InstanceID", Instance.CurrentInstanceID);

            // ExecuteScalar returns the UserID of the first matching row, or null when nothing
            // matches.
            object id = Cmd.ExecuteScalar();
            Cn.Close();

            if (id != null)
            {
                ResetBruteForceCounter(Context);

                CurrentUserID = (int)id;
                FormsAuthLoginAndRedirectToReturnUrl(tbUsername.Text, cbRememberMe.Checked, Context);
            }
            else
            {
                LogInvalidLoginAttempt(Context);
            }
        }

        public static bool IsBruteForce(HttpContext context)
        {
            if (context.Session["LastTry"] != null)
            {
                // Blocks only when the last try was under 5 minutes ago and more than 5 failures
                // are counted, so after six failures the next attempt is refused.
                if (DateTime.Now.Subtract((DateTime)context.Session["LastTry"]).TotalMinutes < 5 && context.Session["InvalidLogins"] != null)
                {
                    if (Convert.ToInt32(context.Session["InvalidLogins"]) > 5)
                    {
                        context.Response.Write("5 invalid login attempts. Please wait 5 mins from your last attempt.");
                        context.Response.End();
                        return true;
                    }
                }
            }

            // Every attempt that is not blocked refreshes LastTry, so the 5-minute window counts
            // from the latest try.
            context.Session["LastTry"] = DateTime.Now;
            return false;
        }
        
        public static void LogInvalidLoginAttempt(HttpContext context)
        {
            // The counter starts at 1 on the first failure and grows by one per failure until
            // ResetBruteForceCounter sets it to null.
            if (context.Session["InvalidLogins"] == null)
                context.Session["InvalidLogins"] = 1;
            else
                context.Session["InvalidLogins"] = Convert.ToInt32(context.Session["InvalidLogins"]) + 1;
        }
        
        public static void ResetBruteForceCounter(HttpContext context)
        {
            context.Session["LastTry"] = null;
            context.Session["InvalidLogins"] = null;
        }

        public static void FormsAuthLogin(string userName, bool rememberMe, HttpContext context)
        {
            ResetBruteForceCounter(context);

            // Without remember me, a session cookie is set; with it, a persistent ticket valid for
            // 20 days is built and written as a cookie.
            if (!rememberMe)
            {
                FormsAuthentication.SetAuthCookie(userName, false);
                return;
            }

            FormsAuthentication.Initialize();
            DateTime expirationDate = DateTime.Now.AddDays(20);
            string ticketEncrypted = FormsAuthentication.Encrypt(new FormsAuthenticationTicket(1, userName, DateTime.Now, expirationDate, true,
                String.Empty, FormsAuthentication.FormsCookiePath));
            HttpCookie c = new HttpCookie(FormsAuthentication.FormsCookieName, ticketEncrypted);
            c.Expires = expirationDate;
            HttpContext.Current.Response.Cookies.Add(c);
        }

        public static void FormsAuthLoginAndRedirectToReturnUrl(string userName, bool rememberMe, HttpContext context)
        {
            FormsAuthLogin(userName, rememberMe, context);

            string returnUrl = FormsAuthentication.GetRedirectUrl(userName, true);

            // An empty redirect target falls back to Default.aspx.
            if (String.IsNullOrEmpty(returnUrl)) returnUrl = "Default.aspx";
            HttpContext.Current.Response.Redirect(returnUrl);
        }
    }
}

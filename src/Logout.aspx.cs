/*
 * Drops the forms authentication ticket and sends the user back to Default.aspx.
 */
using System;
using System.Web.Security;

namespace ZendeBex
{
    public class Logout : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            FormsAuthentication.SignOut();
            Response.Redirect("Default.aspx");
        }
    }
}

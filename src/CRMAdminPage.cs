/*
 * Base page for admin-only pages that also marks the Admin menu entry active.
 */
using System;
using System.Web.UI;

namespace ZendeBex
{
    public class CRMAdminPage : CRMPage
    {
        protected override void OnInit(EventArgs e)
        {
            ActiveMenuElement = MenuElements.Admin;
            if (!IsAdmin)
            {
                // Passing true ends the response, so base initialization never runs for
                // non-admins.
                Response.Redirect("Default.aspx", true);
                return;
            }
            base.OnInit(e);
        }
    }
}

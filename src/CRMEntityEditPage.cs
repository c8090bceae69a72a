/*
 * Fills an assignee drop-down: admins get the full user list, and other users get only an empty
 * choice and themselves.
 */
using System.Web.UI.WebControls;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public class CRMEntityEditPage : CRMPage
    {
        protected void FillUsersDropDown(DropDownList ddlAssignTo)
        {
            if (IsAdmin)
                ZendeBex.BusinessLayer.User.FillUsersDropDown(ddlAssignTo);
            else
            {
                ddlAssignTo.Items.Clear();
                ddlAssignTo.Items.Add(new ListItem("", ""));
                ddlAssignTo.Items.Add(new ListItem(Page.User.Identity.Name, CurrentUserID.ToString()));
                // Index 1 preselects the current user, after the blank entry at index 0.
                ddlAssignTo.SelectedIndex = 1;
            }
        }
    }
}

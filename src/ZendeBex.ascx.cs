/*
 * Main master page: before rendering, it points the help link at the current page's help file and
 * shows search, recents and most menu items only to signed-in users. The Admin item is shown only
 * to admins, and logout is hidden under Windows authentication. The content page's active menu
 * element decides which item gets the active class, and the configured title is put before the
 * page title. GetVersion builds the version markup that the print master shows.
 */
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public class ZendeBexMaster : MasterPage
    {
        public MenuElements activeMenuElement;

        protected ContentPlaceHolder head;
        protected HtmlForm form1;
        protected ScriptManager ScriptManager1;
        protected HtmlGenericControl spanRecents;
        protected HtmlGenericControl spanLoggedIn;
        protected HtmlButton btnLogout;
        protected HtmlGenericControl liHome;
        protected Label Label1;
        protected HtmlGenericControl liLeads;
        protected HtmlGenericControl liContacts;
        protected HtmlGenericControl liCompanies;
        protected HtmlGenericControl liProjects;
        protected HtmlGenericControl liReports;
        protected HtmlGenericControl liAdmin;
        protected Label lblAdmin;
        protected HtmlGenericControl divSearch;
        protected TextBox tbSearch;
        protected ContentPlaceHolder tabmenu2;
        protected ContentPlaceHolder ContentPlaceHolder1;
        protected HtmlGenericControl divPoweredBy;
        protected HtmlAnchor anchorHelp;
        protected Label lblHlp;

        protected void Page_Load(object sender, System.EventArgs e)
        {
        }

        protected void Page_PreRender(object sender, System.EventArgs e)
        {
            // The cast requires every content page to derive from CRMPage, and any other page
            // throws here.
            anchorHelp.Attributes["onclick"] = "DisplayHelp('" + ((CRMPage)Page).HelpFilePath() + "');";

            bool isLoggedIn = Page.User.Identity.IsAuthenticated;
            // User resolves to the business-layer User class, so admin status comes from the
            // stored current user id, not from the principal.
            bool isAdmin = User.IsAdmin(User.CurrentUserID);

            spanLoggedIn.Visible = isLoggedIn;
            tbSearch.Visible = isLoggedIn;
            divSearch.Visible = isLoggedIn;

            liAdmin.Visible = isAdmin;
            // Leads and Reports are not toggled here and stay visible whatever the login state.
            liCompanies.Visible = isLoggedIn;
            liContacts.Visible = isLoggedIn;
            liHome.Visible = isLoggedIn;
            spanRecents.Visible = isLoggedIn;
            liProjects.Visible = isLoggedIn;

            // Under Windows authentication there is no forms ticket to drop, so logout is hidden.
            btnLogout.Visible = !(Page.User is WindowsPrincipal);

            // A value with no case here marks no item as active.
            switch (activeMenuElement)
            {
                case MenuElements.Home:
                    liHome.Attributes["class"] = "active";
                    break;
                case MenuElements.Companies:
                    liCompanies.Attributes["class"] = "active";
                    break;
                case MenuElements.Leads:
                    liLeads.Attributes["class"] = "active";
                    break;
                case MenuElements.Contacts:
                    liContacts.Attributes["class"] = "active";
                    break;
                case MenuElements.Projects:
                    liProjects.Attributes["class"] = "active";
                    break;
                case MenuElements.Admin:
                    liAdmin.Attributes["class"] = "active";
                    break;
                case MenuElements.Reports:
                    liReports.Attributes["class"] = "active";
                    break;
            }

            // With title CRM and page title Contacts, the result is CRM Contacts.
            Page.Title = Settings.Title + " " + Page.Title;
        }

        public static string GetVersion()
        {
            // The result is HTML markup, so callers write it through InnerHtml.
            return Assembly.GetExecutingAssembly().GetName().Version + " <b style='color:red'>trial version</b>. <u><a href='http://www.crm-vendor.example/crm-software/purchase/'>go full</a></u>";
        }

        protected int CurrentUserID
        {
            get { return User.CurrentUserID; }
        }
    }
}

/*
 * Registers the sorttable.js client script include once per page under the "sorttable" key, doing
 * so in OnLoad for every page derived from this class before CRMPage's own load step runs.
 */
using System.Web.UI;

namespace ZendeBex
{
    public class CRMJSSortablePage : CRMPage
    {
        protected override void OnLoad(System.EventArgs e)
        {
            MakePageSortable(this);
            base.OnLoad(e);
        }

        public static void MakePageSortable(Page page)
        {
            if (!page.ClientScript.IsClientScriptIncludeRegistered("sorttable"))
            {
                // ResolveClientUrl turns the application-root path into a URL the browser can use
                // from this page.
                string url = page.ResolveClientUrl("~/js/sorttable.js");
                page.ClientScript.RegisterClientScriptInclude("sorttable", url);
            }
        }
    }
}

/*
 * Base for list pages: it loads the current user's column settings on load and splits a DataTable
 * into 20-row pages. It also builds pager markup that keeps the other query string values.
 */
using System.Data;
using System.Web.UI.WebControls;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public class CRMEntityListPage : CRMPage
    {
        protected UserGridColumnsSettings CurrUserColsSettings;
        protected string _pagerString = "";

        protected override void OnLoad(System.EventArgs e)
        {
            CurrUserColsSettings = new UserGridColumnsSettings(CurrentUserID);
            base.OnLoad(e);
        }

        protected PagedDataSource MakePagedDataSource(Repeater repeaterControl, DataTable dataTable, out string pagerString)
        {
            PagedDataSource p = new PagedDataSource();
            p.DataSource = dataTable.DefaultView;
            p.AllowPaging = true;
            p.PageSize = 20;

            int page = 0;
            // An unparsable page value leaves page at 0, so ?page=abc shows the first page.
            if (!string.IsNullOrEmpty(Request.QueryString["page"]))
                int.TryParse(Request.QueryString["page"], out page);
            p.CurrentPageIndex = page;

            pagerString = "";
            // No pager markup is built when every row fits on one page.
            if (p.PageCount > 1)
            {
                //form the pagination URL
                string pageSkelet = "";
                // Every key except page is carried over, so ?q=x&page=2 gives the pattern
                // ?q=x&&page={0}, whose number GetPaginationString fills in.
                foreach (string key in Request.QueryString.Keys)
                    if (key != "page")
                        pageSkelet += key + "=" + Request.QueryString[key] + "&";
                string pagingURL = "?" + pageSkelet + "&page={0}";

                pagerString = VariousUtils.GetPaginationString(page, p.PageCount, pagingURL);
            }

            return p;
        }
    }
}

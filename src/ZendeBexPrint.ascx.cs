/*
 * Print master page that, on load, only fills its version span with the markup from the main
 * master's GetVersion.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
namespace ZendeBex
{
    public class ZendeBexPrintMaster : MasterPage
    {
        protected HtmlHead Head1;
        protected ContentPlaceHolder head;
        protected HtmlForm form1;
        protected ContentPlaceHolder ContentPlaceHolder1;
        protected HtmlGenericControl spanVersion;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            spanVersion.InnerHtml = ZendeBexMaster.GetVersion();
        }
    }
}

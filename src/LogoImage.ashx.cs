/*
 * Serves the logo as PNG that can be cached privately for one day: the stored logo bytes from
 * settings when present, otherwise images/logo.png from disk.
 */
using System.Web;
using System.Web.SessionState;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public class LogoImage : IHttpHandler, IReadOnlySessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.Cache.SetCacheability(HttpCacheability.Private);
            context.Response.Cache.SetMaxAge(new System.TimeSpan(24, 0, 0));
            context.Response.Cache.SetExpires(System.DateTime.Now.AddDays(1));
            context.Response.ContentType = "image/png";

            // A null setting means no custom logo is stored, so the bundled file is sent.
            if (Settings.LogoImage == null)
            {
                context.Response.WriteFile(context.Server.MapPath("images/logo.png"));
            }
            else
            {
                byte[] imgBytes = Settings.LogoImage;
                context.Response.OutputStream.Write(imgBytes, 0, imgBytes.Length);
                context.Response.ContentType = "image/png";
            }
        }

        public bool IsReusable { get { return true; } }
    }
}

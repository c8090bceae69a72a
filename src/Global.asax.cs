/*
 * Application lifecycle hooks: they start and stop the mail checker and the task reminder job with
 * the application and report unhandled errors. On the first request that has a URL, they also
 * start a keep-alive aimed at ajaxutils.ashx.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            MailChecker.StartMailChecker();
            BusinessLayer.Tasks.StartReminderJob();
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            Exception ex = Server.GetLastError();

            ExceptionHandler.SendErrorReport(ex);

            // A failed type initializer stays failed for the AppDomain, so the domain is unloaded
            // and the next request can start afresh.
            if (ex is TypeInitializationException)
            {
                HttpRuntime.UnloadAppDomain();
            }
        }

        protected void Application_End(object sender, EventArgs e)
        {
            MailChecker.StopMailChecker();
            BusinessLayer.Tasks.StopReminderJob();

            if (KeepAlive.IsKeepingAlive)
                KeepAlive.FetchApplicationUrl();
        }

        protected void Application_BeginRequest(Object Sender, EventArgs e)
        {
            if (KeepAlive.IsKeepingAlive) return;

            if (HttpContext.Current == null) return;

            if (HttpContext.Current.Request.Url == null) return;

            KeepAlive.Start(VariousUtils.GetAndCacheApplicationURL(HttpContext.Current) + "/ajaxutils.ashx");
        }

    }
}

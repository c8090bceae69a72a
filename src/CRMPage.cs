/*
 * Serves as the base page for the application. The constructor builds a SQL connection and command
 * from the "DBConnectionString" setting and links them, but does not open the connection; derived
 * pages open and close Cn around their own queries. InitializeCulture first resolves the current
 * instance, ending the response with the error text if none is found, and then applies the
 * instance's language. The class also offers helpers for alerts, help file paths, admin checks and
 * custom field display.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.UI;
using NorviNix;

namespace ZendeBex
{
    public class CRMPage : Page
    {
        protected SqlConnection Cn;
        protected SqlCommand Cmd;
        protected string HelpFile { get; set; }

        protected MenuElements ActiveMenuElement
        {
            // Write-only; it casts Master to ZendeBexMaster, so setting it throws on a page whose
            // master is not that type.
            set { ((ZendeBexMaster)Master).activeMenuElement = value; }
        }

        protected int CurrentUserID
        {
            get { return BusinessLayer.User.CurrentUserID;}
            set { BusinessLayer.User.CurrentUserID = value;}
        }

        bool _isAdmin;
        /// <summary>
        /// Caches the admin lookup so IsAdmin calls BusinessLayer only once per page instance.
        /// </summary>
        private Boolean? _isAdminChecked;

        /// <summary>
        /// whether current user is admin
        /// </summary>
        public bool IsAdmin
        {
            get
            {
                if (!_isAdminChecked.HasValue)
                {
                    _isAdmin = BusinessLayer.User.IsCurrentUserAdmin();
                    _isAdminChecked = true;
                }

                return _isAdmin;
            }
        }

        protected override void InitializeCulture()
        {
            //find instance
            try
            {
                // The value is discarded; the read exists to raise InstanceNotFoundException, and
                // Response.End stops the request before the language lookup.
                var currInstance = Instance.CurrentInstanceID;
            }
            catch (InstanceNotFoundException exp)
            {
                Response.Write("Error - " + exp.Message);
                Response.End();
            }

            var language = BusinessLayer.Settings.Language;
            // UI text and formatting culture both take the same language before the base step
            // runs.
            this.UICulture = language;
            this.Culture = language;
            base.InitializeCulture();
        }

        /// <summary>
        /// shows alert using ScriptManager
        /// </summary>
        /// <param name="message"></param>
        public void Alert(string message)
        {
            // Backslashes are doubled first so the ones added later are not doubled again; single
            // quotes become double quotes so they cannot end the JavaScript string. Example: it's
            // plus a newline becomes alert('it"s\n').
            message = message.Replace("\\", @"\\").Replace("'", @"""").Replace("\n", @"\n").Replace("\r", @"\r");
            // Ticks in the key make each call a separate registration, so several alerts in one
            // request all render.
            ScriptManager.RegisterStartupScript(this.Page, typeof(Page), "dialog" + DateTime.Now.Ticks, "alert('" + message + "');", true);
        }

        /// <summary>
        /// returns path to help file
        /// </summary>
        /// <returns>path to help file</returns>
        public string HelpFilePath()
        {
            if (HelpFile != null)
                return HelpFile;

            // Example: "/app/ProjectEdit.aspx" gives "ProjectEdit.aspx", then
            // "help/ProjectEdit.htm"; every "aspx" in the name is replaced.
            var helpFile = Request.Path.Substring(Request.Path.LastIndexOf("/") + 1);
            helpFile = "help/" + helpFile.Replace("aspx", "htm");

            // Existence is checked on the lower-cased path relative to the page, but the path
            // returned keeps its original case.
            if (!System.IO.File.Exists(this.MapPath(helpFile.ToLower())))
                helpFile = "help/nohelp.htm";

            return helpFile;
        }

        /// <summary>
        /// converts value of custom field to the correct datatype
        /// </summary>
        /// <param name="fieldId">id of a custom field</param>
        /// <param name="fieldType">type of the field</param>
        /// <param name="fieldValue">value</param>
        /// <returns>converted value as a string</returns>
        protected static string ShowCustomFieldValue(object fieldId, object fieldType, object fieldValue)
        {
            return BusinessLayer.CustomFields.GetCustomFieldValue(fieldId, fieldType, fieldValue);
        }

        protected override void OnLoad(EventArgs e)
        {
            BusinessLayer.VariousUtils.GetAndCacheApplicationURL(Context);
            base.OnLoad(e);
        }

        /// <summary>
        /// Simple constructor, just creates SQL connection and command
        /// </summary>
        public CRMPage()
        {

            string conStr = "";
            // A missing setting throws inside the try and is swallowed, leaving conStr empty, so
            // the failure only shows when Cn is opened.
            try
            {
                conStr = ConfigurationManager.ConnectionStrings["DBConnectionString"].ConnectionString;
            }
            catch
            {
            }
            Cn = new SqlConnection(conStr);
            Cmd = new SqlCommand();
            Cmd.Connection = Cn;
        }
    }
}

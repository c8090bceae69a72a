/*
 * Turns the posted gdFile and gdFileName form values into attachment entries that carry a Google
 * Drive URL and a name.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public class GoogleDocsPicker : UserControl
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
        }

        public List<FileAttachment> GetGoogleDocs()
        {
            List<FileAttachment> attachments = new List<FileAttachment>();

            NameValueCollection form = Request.Form;
            string[] gdFiles = form.GetValues("gdFile");
            string[] gdNames = form.GetValues("gdFileName");

            if (gdFiles == null || gdNames == null)
                return attachments;

            // Values are paired by index, so the name list must be at least as long as the URL
            // list.
            for (int i = 0; i < gdFiles.Length; i++)
                attachments.Add(new FileAttachment { FileName = gdNames[i], GoogleDriveUrl = gdFiles[i] });

            return attachments;
        }
    }
}

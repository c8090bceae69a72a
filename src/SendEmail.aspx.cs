/*
 * Backs a page that sends one email to a list of companies and contacts. The recipient list lives
 * in a session DataTable created on demand. It is cleared on the first GET, seeded from
 * comma-separated CompanyID and ContactID query-string lists, and then changed by add and remove
 * postbacks, with the repeater rebound after each change. Name and email lookups share the page's
 * Cn connection and Cmd command. On send, uploaded files become attachments and each row is mailed
 * as a company or a contact. The session table is then dropped and the user is redirected.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using ZendeBex.BusinessLayer;
using System.Net.Mail;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZendeBex
{
    public partial class SendEmail : CRMPage
    {
        /// <summary>
        /// Both are refilled on every load: the from address comes from settings and the reply-to
        /// address from the current user's email.
        /// </summary>
        protected string _fromEmail = "";
        protected string _replyToEmail = "";
        /// <summary>
        /// These are deferred LINQ queries over the query-string text: each enumeration parses the
        /// strings again, and a non-numeric id fails only when the query is first enumerated, not
        /// when it is built.
        /// </summary>
        private IEnumerable<int> _companyIdsFromQueryString;
        private IEnumerable<int> _contactIdsFromQueryString;

        /// <summary>
        /// Created on first access with an auto-incrementing ID primary key, then Name, EntityID
        /// and IsCompanyNotContact columns. Rows are added positionally and read back by index, so
        /// this column order is relied on elsewhere on the page.
        /// </summary>
        private DataTable RecipientsTemporaryDataTable
        {
            get
            {
                if (Session["TmpRecipientsTable"] == null)
                {
                    DataTable RecipientsTable = new DataTable();
                    DataColumn columnId = new DataColumn("ID", typeof(int));
                    columnId.AutoIncrement = true;
                    // Seed and step of 1 give row IDs 1, 2, 3 and so on. The remove command sends
                    // this ID back, and Rows.Find locates it through the primary key.
                    columnId.AutoIncrementSeed = columnId.AutoIncrementStep = 1;
                    RecipientsTable.Columns.Add(columnId);
                    RecipientsTable.PrimaryKey = new DataColumn[] { columnId };

                    RecipientsTable.Columns.Add(new DataColumn("Name", typeof(string)));
                    RecipientsTable.Columns.Add(new DataColumn("EntityID", typeof(int)));
                    RecipientsTable.Columns.Add(new DataColumn("IsCompanyNotContact", typeof(bool)));

                    Session["TmpRecipientsTable"] = RecipientsTable;
                }
                return (DataTable)Session["TmpRecipientsTable"];
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            ActiveMenuElement = MenuElements.NONE;
            _fromEmail = Settings.FromAddress;

            // The from address is checked only when the default SMTP setup is off; a blank one
            // ends the response with a message and nothing else is processed.
            if (!Settings.UseDefaultSmtp)
            {
                if (_fromEmail == null || _fromEmail.Trim() == string.Empty)
                {
                    Response.Write("Sorry, but the email setup is incomplete. Please go back and visit the admin section.");
                    Response.End();
                    return;
                }
            }

            if (!IsPostBack)
            {
                // A fresh GET discards any list left in the session from an earlier visit, so
                // accumulated recipients survive only across postbacks.
                Session["TmpRecipientsTable"] = null;             
            }

            // Example: ?CompanyID=3,,7 splits to "3" and "7" because empty entries are dropped; a
            // missing parameter becomes "" and yields no ids.
            string[] companyIdsToAttachFromQueryString = (Request.QueryString["CompanyID"] ?? "").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            _companyIdsFromQueryString = from strCompanyId in companyIdsToAttachFromQueryString select int.Parse(strCompanyId);
            
            string[] contactIdsToAttachFromQueryString = (Request.QueryString["ContactID"] ?? "").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            _contactIdsFromQueryString = from strContactId in contactIdsToAttachFromQueryString select int.Parse(strContactId);

            // Seeding happens only on the first request; postbacks rebuild the id queries, which
            // the redirect in btnSend_Click needs, but do not add rows again.
            if (!IsPostBack)
            {
                string name, email;
                foreach (int companyId in _companyIdsFromQueryString)
                {
                    GetCompanyNameAndEmail(companyId, out name, out email);
                    // Entities with an empty email, including ids with no matching row where both
                    // outs stay "", are skipped silently here; btnAdd_Click alerts instead.
                    if (email != "")
                        RecipientsTemporaryDataTable.Rows.Add(null, name, companyId, true);
                }

                foreach (int contactId in _contactIdsFromQueryString)
                {
                    GetContactNameAndEmail(contactId, out name, out email);
                    if (email != "")
                        RecipientsTemporaryDataTable.Rows.Add(null, name, contactId, false);
                }

                string signature = BusinessLayer.User.GetUserSignature(CurrentUserID);
                if (!string.IsNullOrWhiteSpace(signature))
                {
                    // When the user has a signature, the body is prefilled with a "--" separator
                    // line followed by it.
                    tbBody.Text = "\n--\n" + signature;
                }
            }
            
            // Runs on every load so the repeater always reflects the current session table.
            BindRecipientRepeater();
            // Page_Load runs before postback event handlers, so btnSend_Click sees this value.
            _replyToEmail = BusinessLayer.User.GetEmailByUserID(CurrentUserID);
        }

        protected void rptRecipients_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "remove")
            {
                string recipientId = e.CommandArgument.ToString();
                // CommandArgument carries the row's ID value, which Rows.Find resolves through the
                // table's primary key.
                RecipientsTemporaryDataTable.Rows.Remove(RecipientsTemporaryDataTable.Rows.Find(int.Parse(recipientId)));
                BindRecipientRepeater();
            }
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            string name = "";
            string email = "";

            bool isCompany = false;
            int entityId = 0;

            // The company input wins when both hidden inputs are filled; the contact branch leaves
            // isCompany false.
            if (!string.IsNullOrEmpty(Request.Form["inputAddCompany"]))
            {
                entityId = int.Parse(Request.Form["inputAddCompany"]);
                GetCompanyNameAndEmail(entityId, out name, out email);
                isCompany = true;
            }
            else if (!string.IsNullOrEmpty(Request.Form["inputAddContact"]))
            {
                entityId = int.Parse(Request.Form["inputAddContact"]);
                GetContactNameAndEmail(entityId, out name, out email);
            }

            // An empty name means nothing was chosen or no row matched, and nothing happens. A
            // found entity without an email gets an alert instead of a row.
            if (name != "")
            {
                if (email != "")
                {
                    RecipientsTemporaryDataTable.Rows.Add(null, name, entityId, isCompany);
                    BindRecipientRepeater();
                }
                else Alert(string.Format("'{0}' has no email specified", name));
            }

            // Resets the search box to its prompt text after every add attempt.
            tbAddNew.Text = "type for suggestions";
        }

        /// <summary>
        /// Both outs start as "", so callers can test for "" when no row matches; NULL columns also
        /// read back as "".
        /// </summary>
        private void GetCompanyNameAndEmail(int companyId, out string name, out string email)
        {
            name = email = "";

            Cn.Open();
            Cmd.CommandText = "SELECT Name, Email FROM crmCompanies WHERE CompanyID=@CompanyID";
            // Cmd is shared across lookups, so the previous call's parameter must be removed
            // before this one is added.
            Cmd.Parameters.Clear();
            Cmd.Parameters.AddWithValue("@CompanyID", companyId);
            SqlDataReader reader = Cmd.ExecuteReader();
            if (reader.Read())
            {
                name = reader["Name"].ToString();
                email = reader["Email"].ToString();
            }
            Cn.Close();
        }

        private void GetContactNameAndEmail(int contactId, out string name, out string email)
        {
            name = email = "";

            Cn.Open();
            // The display name is built in SQL; under SQL Server's default null handling, a NULL
            // first or last name makes the whole Name NULL, which reads back as "".
            Cmd.CommandText = "SELECT FirstName + ' ' + LastName AS Name, Email FROM crmContacts WHERE ContactID=@ContactID";
            Cmd.Parameters.Clear();
            Cmd.Parameters.AddWithValue("@ContactID", contactId);
            SqlDataReader reader = Cmd.ExecuteReader();
            if (reader.Read())
            {
                name = reader["Name"].ToString();
                email = reader["Email"].ToString();
            }
            Cn.Close();
        }

        protected void btnSend_Click(object sender, EventArgs e)
        {
            // attachments stays null when the request has no files; the same list is handed to
            // every send call in the loop below.
            List<Attachment> attachments = null;

            if (Request.Files.Count > 0)
            {
                // Process Request.Files.
                attachments = new List<Attachment>();

                // Request.Files also contains file inputs left empty; those have a blank FileName
                // and are skipped.
                for (int i = 0; i < Request.Files.Count; i++)
                {
                    // Ignore the current file if there is nothing there. 
                    // Note, on older browsers that do not support HTML5 multiple file uploads, we will have a max of 1 file only.
                    if (Request.Files[i].FileName.Trim() == "")
                        continue;

                    string fileName = Path.GetFileName(Request.Files[i].FileName); // use path to not include the folder structure the original file came from

                     // Add the attachment to the attachments list.
                    attachments.Add(new Attachment(Request.Files[i].InputStream, fileName));
                }
            }

            // Index 2 is EntityID and index 3 is IsCompanyNotContact, following the column order
            // set up in RecipientsTemporaryDataTable.
            foreach (DataRow dataRow in RecipientsTemporaryDataTable.Rows)
            {
                bool isCompanyNotContact = (bool)dataRow[3];
                int recipientId = (int)dataRow[2];

                if (isCompanyNotContact)
                    SendMail.SendEmailToCompany(CurrentUserID, recipientId, tbSubj.Text, tbBody.Text, _replyToEmail, attachments);
                else
                    SendMail.SendEmailToContact(CurrentUserID, recipientId, tbSubj.Text, tbBody.Text, _replyToEmail, attachments);
            }
            // Dropped after all sends return, so the next visit starts with an empty list.
            Session["TmpRecipientsTable"] = null;

            // Exactly one query-string company id returns to that company; otherwise exactly one
            // contact id returns to that contact. For example, ?CompanyID=4&ContactID=8 goes to
            // company 4, and ?ContactID=1,2 goes to default.aspx.
            if (_companyIdsFromQueryString.Count() == 1)
                Response.Redirect("CompanyView.aspx?CompanyID=" + _companyIdsFromQueryString.ElementAt(0));
            else if (_contactIdsFromQueryString.Count() == 1)
                Response.Redirect("ContactView.aspx?ContactID=" + _contactIdsFromQueryString.ElementAt(0));
            else
                Response.Redirect("default.aspx", true);
        }

        /// <summary>
        /// Called after every change to the session table, so the list shown matches what
        /// btnSend_Click will mail.
        /// </summary>
        private void BindRecipientRepeater()
        {
            rptRecipients.DataSource = RecipientsTemporaryDataTable;
            rptRecipients.DataBind();
        }
    }
}

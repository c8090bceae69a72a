/*
 * Lets an admin import companies from an uploaded CSV file, one company per record, then returns
 * to the list. Each record's fourteen columns are read by position in the order the companies page
 * export writes them. Each record is created through Company.CreateCompany on the page's shared
 * Cmd, and its tags are applied afterwards.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using ZendeBex.BusinessLayer;
using NorviNix.Csv;
using NorviNix;

namespace ZendeBex
{
    public class CompanyImportCSV : CRMPage
    {
        protected Label lblTitle;
        protected FileUpload uploadCSV;
        protected Button btnImport;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect ends the request, so non-admins never reach the import handler.
            if (!this.IsAdmin) Response.Redirect("Companies.aspx");

            ActiveMenuElement = MenuElements.Companies;
        }

        protected void btnImport_Click(object sender, EventArgs e)
        {
            // The connection stays open for the whole import, so every CreateCompany call reuses
            // it.
            Cn.Open();

            var csvFileReader = new CsvReader(new StreamReader(uploadCSV.PostedFile.InputStream), false);

            while (csvFileReader.ReadNextRecord())
            {
                string name = "", email = "", website = "", phone = "", mobilePhone = "", address1 = "",
                    address2 = "", city = "", stateRegion = "", country = "", postalCode = "", comments = "", fax = "", tags = "";
                // If a column read throws, the fields read before it keep their values and the
                // rest stay empty strings.
                try
                {
                    name = csvFileReader[0];
                    email = csvFileReader[1];
                    website = csvFileReader[2];
                    phone = csvFileReader[3];
                    fax = csvFileReader[4];
                    mobilePhone = csvFileReader[5];
                    address1 = csvFileReader[6];
                    address2 = csvFileReader[7];
                    city = csvFileReader[8];
                    stateRegion = csvFileReader[9];
                    country = csvFileReader[10];
                    postalCode = csvFileReader[11];
                    comments = csvFileReader[12];
                    tags = csvFileReader[13];
                }
                catch
                {
                }

                // A record whose name is already taken is skipped, tags included. Any other
                // exception leaves the loop, and the redirect below is not reached.
                try
                {
                    var newCompanyId = Company.CreateCompany(Cmd,
                        Instance.CurrentInstanceID,
                        name, email, website, phone, mobilePhone, address1, address2, city, stateRegion, country, postalCode, comments, fax);

                    if (!string.IsNullOrEmpty(tags))
                        TagUtils.TagCompany(tags, Instance.CurrentInstanceID, newCompanyId);
                }
                catch (CompanyNameAlreadyTakenException)
                {
                }
            }

            Cn.Close();
            Response.Redirect("Companies.aspx");
        }
    }
}

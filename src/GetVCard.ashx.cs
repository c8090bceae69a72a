/*
 * Serves a vCard file for one contact or one company, read from the database by the ContactID or
 * CompanyID query-string value. ProcessRequest parses both ids, prefers the contact id when it is
 * non-zero, and passes the id to one of two builder methods. Each builder creates a VCard with its
 * address, phone, email and, for companies, URL entries already attached. It then opens its own
 * command and connection, fills those entries from the matching row, and returns null when no row
 * matches. Only a non-null card is written to the response as a downloadable attachment; otherwise
 * the response body stays empty.
 */
using System.Data.SqlClient;
using System.Web;
using ZendeBex.BusinessLayer.VCard;
using NorviNix;

namespace ZendeBex
{
    /// <summary>
    /// Using this http handler,a user can download a vCard of a Contact or a company, for further importing to other programs, e.g. Outlook
    /// </summary>
    public class GetVCard : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            /*
             * URL looks like http://.../GetVCard.ashx/?ContactID=123 (to get contact) or
             * http://.../GetVCard.ashx/?CompanyID=123 to get Company  
             */
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            int contactId;
            // A missing or non-numeric ContactID leaves contactId at 0, because TryParse sets the
            // out value to 0 on failure, so 0 means "not requested".
            int.TryParse(request.QueryString["ContactID"], out contactId);

            int companyId;
            int.TryParse(request.QueryString["CompanyID"], out companyId);

            VCard vCard = null;
            // When both ids are given, for example ?ContactID=5&CompanyID=9, only contact 5 is
            // exported and the company id is ignored.
            if (contactId != 0)
            {
                vCard = GetContactVCard(contactId, response);
            }
            else if (companyId != 0)
            {
                vCard = GetCompanyVCard(companyId, response);
            }

            //now generate the vCard
            if (vCard != null)
            {
                // Content type and disposition are set only after a card was found, so an unknown
                // or absent id produces an empty response without these headers.
                response.ContentType = "text/x-vCard";
                // The attachment disposition makes the browser save the card instead of showing
                // it; every export uses the same file name, vCard.vcf.
                response.AppendHeader("Content-Disposition", "attachment;filename=\"vCard.vcf\";");
                response.Write(vCard.WriteToString());
            }
        }

        /// <summary>
        /// Builds a company card. The entry objects are added to the card's lists first and filled
        /// afterwards through the locals. Returns null when no crmCompanies row has the given
        /// CompanyID.
        /// </summary>
        private VCard GetCompanyVCard(int companyId, HttpResponse response)
        {
            VCard vCard = new VCard();
            Address address = new Address();
            vCard.Addresses.Add(address);
            PhoneNumber phone = new PhoneNumber();
            vCard.Phones.Add(phone);
            PhoneNumber mobilePhone = new PhoneNumber();
            vCard.Phones.Add(mobilePhone);
            EmailAddress email = new EmailAddress();
            vCard.Emails.Add(email);
            URL url = new URL();
            vCard.URLs.Add(url);

            // This method opens the command's connection itself and closes it after reading, on
            // both the found and not-found paths.
            SqlCommand cmd = DBUtils.GetNewCommandObject(null);
            cmd.CommandText = @"SELECT crmCompanies.*
                FROM crmCompanies
                WHERE CompanyID=@CompanyID";

            cmd.Parameters.AddWithValue("@CompanyID", companyId);

            cmd.Connection.Open();
            var r = cmd.ExecuteReader();
            bool hasData = false;

            // Only the first row is read; hasData records whether any row existed, and it decides
            // between returning the card and returning null.
            if (r.Read())
            {
                hasData = true;

                #region set vCard values
                // ToString on a database NULL yields an empty string, so empty columns become
                // empty card fields rather than errors.
                address.Country = r["Country"].ToString();
                address.HomeWorkType = HomeWorkTypes.WORK;
                address.Postcode = r["PostalCode"].ToString();
                // Both address lines are joined with one space, e.g. "12 Main St" and "Unit 4"
                // give "12 Main St Unit 4"; an empty Address2 leaves a trailing space.
                address.Street = r["Address1"].ToString() + " " + r["Address2"].ToString();
                address.Region = r["StateRegion"].ToString();
                address.Locality = r["City"].ToString();

                email.Address = r["Email"].ToString();
                email.Pref = true;

                phone.Number = r["Phone"].ToString();
                // The main phone is marked preferred and the mobile is not, so the card carries
                // exactly one preferred number.
                phone.Pref = true;
                phone.PhoneTypes = PhoneTypes.VOICE;

                mobilePhone.Number = r["MobilePhone"].ToString();
                mobilePhone.Pref = false;
                mobilePhone.PhoneTypes = PhoneTypes.CELL;

                url.Address = r["Website"].ToString();
                url.HomeWorkTypes = HomeWorkTypes.WORK;

                // A company card sets only Org; no person-name fields are filled.
                vCard.Org = r["Name"].ToString();
                #endregion
            }
            r.Close();
            cmd.Connection.Close();

            if (hasData)
                return vCard;
            return null;
        }

        /// <summary>
        /// Builds a person card from crmContacts. The LEFT JOIN keeps contacts without a company;
        /// their CompanyName comes back NULL and becomes an empty Org. Unlike the company card, it
        /// adds no URL entry. Returns null when no row matches.
        /// </summary>
        private VCard GetContactVCard(int contactId, HttpResponse response)
        {
            VCard vCard = new VCard();
            Address address = new Address();
            vCard.Addresses.Add(address);
            PhoneNumber phone = new PhoneNumber();
            vCard.Phones.Add(phone);
            PhoneNumber mobilePhone = new PhoneNumber();
            vCard.Phones.Add(mobilePhone);
            EmailAddress email = new EmailAddress();
            vCard.Emails.Add(email);

            SqlCommand cmd = DBUtils.GetNewCommandObject(null);
            cmd.CommandText = @"SELECT crmContacts.*, crmCompanies.Name as CompanyName
                FROM crmContacts
                LEFT JOIN crmCompanies ON crmContacts.CompanyID=crmCompanies.CompanyID
                WHERE ContactID=@ContactID";

            cmd.Parameters.AddWithValue("@ContactID", contactId);

            cmd.Connection.Open();
            var r = cmd.ExecuteReader();
            bool hasData = false;

            if (r.Read())
            {
                hasData = true;

                #region set vCard values
                address.Country = r["Country"].ToString();
                address.HomeWorkType = HomeWorkTypes.WORK;
                address.Postcode = r["PostalCode"].ToString();
                address.Street = r["Address1"].ToString() + " " + r["Address2"].ToString();
                address.Region = r["StateRegion"].ToString();
                address.Locality = r["City"].ToString();

                email.Address = r["Email"].ToString();
                email.Pref = true;

                phone.Number = r["Phone"].ToString();
                phone.Pref = true;
                phone.PhoneTypes = PhoneTypes.VOICE;

                mobilePhone.Number = r["MobilePhone"].ToString();
                mobilePhone.Pref = false;
                mobilePhone.PhoneTypes = PhoneTypes.CELL;

                vCard.GivenName = r["FirstName"].ToString();
                // No middle-name column is read, so MiddleName is always set empty.
                vCard.MiddleName = "";
                vCard.Surname = r["LastName"].ToString();
                // Org comes from the joined company row through the CompanyName alias, not from a
                // contacts column.
                vCard.Org = r["CompanyName"].ToString();
                vCard.Title = r["Title"].ToString();
                #endregion
            }
            r.Close();
            cmd.Connection.Close();
            
            if (hasData)
                return vCard;
            return null;
        }

        /// <summary>
        /// Returning true lets the runtime reuse one instance across requests; the class holds no
        /// fields, and all request data lives in locals.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }
    }
}

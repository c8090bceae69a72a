/*
 * Renders a print view of one contact. It reads ContactID from the query string, then loads the
 * contact with its company name and assignee username in one query limited to the current
 * instance. It fills the labels and then adds tag links and custom field values. GetGeneralInfo
 * opens and closes the page's shared connection itself and runs both of its queries through the
 * shared command.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ZendeBex.BusinessLayer;
using System.Data.SqlClient;

namespace ZendeBex
{
    public class ContactPrint : CRMPage
    {
        protected int _contactId;

        protected Label lblName;
        protected Label lblTitle;
        protected Label lblAt;
        protected HtmlAnchor aCompany2;
        protected Label lblTags;
        protected HtmlAnchor lnkAssignedTo;
        protected HtmlAnchor aCompany1;
        protected Label lblTitle2;
        protected Label lblEmail;
        protected Label lblComments;
        protected Label lblPhone;
        protected Label lblFax;
        protected Label lblMobilePhone;
        protected Label lblAddress1;
        protected Label lblAddress2;
        protected Label lblPostalCode;
        protected Label lblCity;
        protected Label lblStateRegion;
        protected Label lblCountry;
        protected Repeater rptCustomFields;

        protected void Page_Load(object sender, EventArgs e)
        {
            // int.Parse throws on a missing or non-numeric ContactID.
            _contactId = int.Parse(Request.QueryString["ContactID"]);
            GetGeneralInfo();

            // Custom fields load after GetGeneralInfo has closed Cn, and they are bound even when
            // no contact row was found.
            rptCustomFields.DataSource = CustomFields.GetFieldValues(NorviNix.Instance.CurrentInstanceID, _contactId,EntityType.Contact, true);
            rptCustomFields.DataBind();
        }

        private void GetGeneralInfo()
        {
            Cn.Open();
            
            Cmd.Parameters.Clear();
            // Both joins are LEFT so a contact with no company or no assignee still returns;
            // missing names come back as DBNull, and the empty-string checks below rely on
            // ToString turning that into "".
            Cmd.CommandText = @"SELECT crmContacts.*, crmCompanies.Name as CompanyName, crmUsers.UserName AS AssigneeUsername
                FROM crmContacts
                LEFT JOIN crmCompanies ON crmContacts.CompanyID=crmCompanies.CompanyID
                LEFT JOIN crmUsers ON crmUsers.UserID=crmContacts.AssignedToUserID
                WHERE ContactID=@ContactID AND crmContacts.InstanceID=@InstanceID";
            Cmd.Parameters.AddWithValue("@ContactID", _contactId);
            Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
            SqlDataReader r = Cmd.ExecuteReader();
            
            // If no row matches, such as a contact from another instance, the labels stay unset
            // and only tags are loaded.
            if (r.Read())
            {
                lblAddress1.Text = HttpUtility.HtmlEncode(r["Address1"].ToString());
                lblAddress2.Text = HttpUtility.HtmlEncode(r["Address2"].ToString());

                var firstName = r["FirstName"].ToString();
                lblName.Text = HttpUtility.HtmlEncode(firstName + " " + r["LastName"].ToString());
                
                lblEmail.Text = HttpUtility.HtmlEncode(r["Email"].ToString());
                lblPhone.Text = HttpUtility.HtmlEncode(r["Phone"].ToString());
                lblFax.Text = HttpUtility.HtmlEncode(r["Fax"].ToString());
                lblMobilePhone.Text = HttpUtility.HtmlEncode(r["MobilePhone"].ToString());

                lblPostalCode.Text = HttpUtility.HtmlEncode(r["PostalCode"].ToString());
                lblStateRegion.Text = HttpUtility.HtmlEncode(r["StateRegion"].ToString());

                lblCity.Text = HttpUtility.HtmlEncode(r["City"].ToString());
                lblCountry.Text = HttpUtility.HtmlEncode(r["Country"].ToString());

                if (r["AssigneeUsername"].ToString() != "")
                {
                    lnkAssignedTo.InnerText = r["AssigneeUsername"].ToString();
                    lnkAssignedTo.HRef = "ViewUser.aspx?UserID=" + r["AssignedToUserID"];
                }

                // Both company links get the name and URL, but only aCompany2 and its "at" label
                // are hidden when there is no company.
                if (r["CompanyName"].ToString() != "")
                {
                    aCompany2.InnerText = aCompany1.InnerText = r["CompanyName"].ToString();
                    aCompany2.HRef = aCompany1.HRef = "CompanyView.aspx?CompanyID=" + r["CompanyID"].ToString();
                    aCompany2.Visible = true;
                    lblAt.Visible = true;
                }
                else
                {
                    aCompany2.Visible = false;
                    lblAt.Visible = false;
                }

                // The title fills both labels, but only lblTitle is hidden when the title is
                // empty.
                if (r["Title"].ToString() != "")
                {
                    lblTitle2.Text = lblTitle.Text = HttpUtility.HtmlEncode(r["Title"].ToString());
                    lblTitle.Visible = true;
                }
                else
                    lblTitle.Visible = false;

                // Comments are encoded as plain text, with no line-break conversion.
                lblComments.Text = HttpUtility.HtmlEncode(r["Comments"].ToString());
            }

            r.Close();
            // The reader is closed first so that Cmd can run the tag query on the same open
            // connection.
            lblTags.Text = TagUtils.GetContactTagsLinkString(_contactId, Cmd);
            
            Cn.Close();
        }
    }
}

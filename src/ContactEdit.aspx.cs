/*
 * Code-behind for the form that creates or edits a contact or lead. Page_Load picks the mode from
 * the ContactID query value. With it, the form is filled from crmContacts on first load; without
 * it, _contactId stays 0 and the lead flag and company can be preset from the query.
 * btnSubmit_Click saves through Contact, then writes custom fields, tags and the assignee against
 * the saved ID and redirects to the view page. FillCompaniesDropDown and GetData share the base
 * page's Cmd and Cn, and each closes its reader and connection before returning.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ZendeBex.BusinessLayer;
using NorviNix;

namespace ZendeBex
{
    public class ContactEdit : CRMEntityEditPage
    {
        /// <summary>
        /// 0 means a new contact until btnSubmit_Click stores the created ID.
        /// </summary>
        protected int _contactId;

        protected RequiredFieldValidator rqvFirstName;
        protected TextBox tbFirstName;
        protected TextBox tbLastName;
        protected TextBox tbTitle;
        protected DropDownList ddlCompany;
        protected CheckBox cbIsLead;
        protected HtmlTableRow trLeadStatus;
        protected DropDownList ddlLeadStatus;
        protected TagsTextBox tbTags;
        protected DropDownList ddlAssignTo;
        protected TextBox tbEmail;
        protected TextBox tbPhone;
        protected TextBox tbMobilePhone;
        protected TextBox tbFax;
        protected TextBox tbAddress1;
        protected TextBox tbAddress2;
        protected TextBox tbCity;
        protected TextBox tbStateRegion;
        protected TextBox tbCountry;
        protected TextBox tbPostalCode;
        protected TextBox tbComments;
        protected Button btnSubmit;
        protected Repeater rptCustomFields;
        protected HtmlTable tblImage;
        protected FileUpload fileImage;
        protected Button btnUpload;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The lists are filled only on the first request, and view state carries them through
            // postbacks. They must be filled before GetData, which selects values in them.
            if (!IsPostBack)
            {
                FillUsersDropDown(ddlAssignTo);
                FillCompaniesDropDown();
                foreach (LeadStatus status in Enum.GetValues(typeof(LeadStatus)))
                    ddlLeadStatus.Items.Add(new ListItem(status.GetDescription(), ((int)status).ToString()));
            }

            if (Request.QueryString["ContactID"] != null)
            {
                // int.Parse throws on a non-numeric ContactID.
                _contactId = int.Parse(Request.QueryString["ContactID"]);
                if (!IsPostBack)
                    GetData();
            }
            else
            {
                // A new contact has no stored image and no lead status yet, so both rows are
                // hidden.
                tblImage.Visible = false;
                trLeadStatus.Visible = false;
                if (!IsPostBack)
                {
                    cbIsLead.Checked = Request.QueryString["Leads"] == "1";
                    if (Request.QueryString["CompanyID"] != null)
                        ddlCompany.SelectedValue = Request.QueryString["CompanyID"];
                }
            }

            // On postback the checkbox holds the user's latest choice, so the highlighted menu
            // follows it.
            ActiveMenuElement = cbIsLead.Checked ? MenuElements.Leads : MenuElements.Contacts;

            // Runs on every request and rebinds the repeater; for a new contact _contactId is 0.
            ShowCustomFields();
        }

        private void FillCompaniesDropDown()
        {
            // The blank first item means no company, and btnSubmit_Click turns it into 0.
            ddlCompany.Items.Add(new ListItem("", ""));

            Cmd.CommandText = "SELECT CompanyID, Name FROM crmCompanies WHERE InstanceID=@InstanceID ORDER BY Name";
            Cmd.Parameters.AddWithValue("@InstanceID", Instance.CurrentInstanceID);
            Cn.Open();
            var dr = Cmd.ExecuteReader();
            while (dr.Read())
                ddlCompany.Items.Add(new ListItem(dr["Name"].ToString(), dr["CompanyID"].ToString()));
            dr.Close();
            Cn.Close();
            // Clearing the parameters lets GetData add @ContactID to the same shared command
            // without a leftover @InstanceID.
            Cmd.Parameters.Clear();
        }

        private void GetData()
        {
            Cmd.CommandText = "SELECT * FROM crmContacts WHERE ContactID=@ContactID";
            Cmd.Parameters.AddWithValue("@ContactID", _contactId);

            Cn.Open();
            var dr = Cmd.ExecuteReader();
            if (dr.Read())
            {
                this.tbFirstName.Text = dr["FirstName"].ToString();
                this.tbLastName.Text = dr["LastName"].ToString();
                this.tbTitle.Text = dr["Title"].ToString();
                this.tbEmail.Text = dr["Email"].ToString();
                this.tbPhone.Text = dr["Phone"].ToString();
                this.tbMobilePhone.Text = dr["MobilePhone"].ToString();
                this.tbFax.Text = dr["Fax"].ToString();
                this.tbAddress1.Text = dr["Address1"].ToString();
                this.tbAddress2.Text = dr["Address2"].ToString();
                this.tbCity.Text = dr["City"].ToString();
                this.tbStateRegion.Text = dr["StateRegion"].ToString();
                this.tbCountry.Text = dr["Country"].ToString();
                this.tbPostalCode.Text = dr["PostalCode"].ToString();
                this.tbComments.Text = dr["Comments"].ToString();
                // A NULL CompanyID becomes "", which selects the blank item.
                this.ddlCompany.SelectedValue = dr["CompanyID"].ToString();
                this.cbIsLead.Checked = Convert.ToBoolean(dr["IsLead"]);
                this.ddlLeadStatus.SelectedValue = Convert.ToInt32(dr["LeadStatus"]).ToString();
                this.trLeadStatus.Visible = this.cbIsLead.Checked;

                // FindByValue means an assignee who is not in the list leaves the default
                // selection instead of being set.
                var assignee = ddlAssignTo.Items.FindByValue(dr["AssignedToUserID"].ToString());
                if (assignee != null)
                    this.ddlAssignTo.SelectedValue = assignee.Value;

                Title = tbFirstName.Text + " " + tbLastName.Text;
            }
            dr.Close();

            //tags
            this.tbTags.Text = TagUtils.GetContactTagsString(_contactId, Cmd);

            // The connection is closed only after the tag lookup, which is handed the same Cmd.
            Cn.Close();
        }

        private void ShowCustomFields()
        {
            rptCustomFields.DataSource = CustomFields.GetFieldValues(Instance.CurrentInstanceID, _contactId, EntityType.Contact, true);
            rptCustomFields.DataBind();
            // The repeater is hidden when there are no custom fields to show.
            rptCustomFields.Visible = rptCustomFields.Items.Count > 0;
        }

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            try
            {
                // Only ArgumentException is caught, and its message is written to the response;
                // other errors propagate.
                Contact.SetContactImage(_contactId, fileImage.PostedFile);
            }
            catch (ArgumentException ae)
            {
                Response.Write(ae.Message);
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            if (!this.Page.IsValid)
                return;

            // Example: the blank item gives 0, and "42" gives 42.
            int companyId = ddlCompany.SelectedValue == "" ? 0 : int.Parse(ddlCompany.SelectedValue);

            if (_contactId == 0) //new contact or lead
            {
                // Creation takes no lead status, since its row is hidden for new contacts; it is
                // set through UpdateContact on later edits. Address lines and comments are passed
                // untrimmed, and the other fields are trimmed.
                _contactId = Contact.CreateContact(
                    Cmd,
                    Instance.CurrentInstanceID,
                    CurrentUserID,
                    companyId,
                    this.tbFirstName.Text.Trim(),
                    this.tbLastName.Text.Trim(),
                    this.tbTitle.Text.Trim(),
                    this.tbEmail.Text.Trim(),
                    this.tbPhone.Text.Trim(),
                    this.tbMobilePhone.Text.Trim(),
                    this.tbAddress1.Text,
                    this.tbAddress2.Text,
                    this.tbCity.Text.Trim(),
                    this.tbStateRegion.Text.Trim(),
                    this.tbCountry.Text.Trim(),
                    this.tbPostalCode.Text.Trim(),
                    this.tbComments.Text,
                    this.tbFax.Text.Trim(),
                    this.cbIsLead.Checked);
            }
            else
            {
                Contact.UpdateContact(
                    Cmd,
                    _contactId,
                    companyId,
                    this.tbFirstName.Text.Trim(),
                    this.tbLastName.Text.Trim(),
                    this.tbTitle.Text.Trim(),
                    this.tbEmail.Text.Trim(),
                    this.tbPhone.Text.Trim(),
                    this.tbMobilePhone.Text.Trim(),
                    this.tbAddress1.Text,
                    this.tbAddress2.Text,
                    this.tbCity.Text.Trim(),
                    this.tbStateRegion.Text.Trim(),
                    this.tbCountry.Text.Trim(),
                    this.tbPostalCode.Text.Trim(),
                    this.tbComments.Text,
                    this.tbFax.Text.Trim(),
                    this.cbIsLead.Checked,
                    (LeadStatus)int.Parse(ddlLeadStatus.SelectedValue));
            }

            // Custom fields, tags and assignment run after the save, so a new contact already has
            // its ID here.
            var adHocFields = CustomFields.ReadCustomFieldsFromPostBack(this.Context, true);
            foreach (var id in adHocFields.Keys)
            {
                CustomFields.SetFieldValue(_contactId, EntityType.Contact, id, adHocFields[id]);
            }

            TagUtils.TagContact(tbTags.Text, Instance.CurrentInstanceID, _contactId);

            // The blank assignee item gives null.
            int? selectedUserID = ddlAssignTo.SelectedValue == "" ? (int?)null : int.Parse(ddlAssignTo.SelectedValue);
            Contact.AssignContactToUser(_contactId, selectedUserID);

            Response.Redirect("ContactView.aspx?ContactID=" + _contactId);
        }

        /// <summary>
        /// Wrapper that renders a custom field input, passing false for both flags.
        /// </summary>
        protected string RenderCustomFieldInput(Object fieldType, Object fieldId, object value)
        {
            return CustomFields.RenderCustomFieldInput(fieldType, fieldId, value, false, false);
        }
    }
}

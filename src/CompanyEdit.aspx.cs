/*
 * Creates or edits one company, chosen by the CompanyID query string; without it the page is in
 * create mode and _companyId stays 0. Page_Load fills the assignee list and, in edit mode on the
 * first request, loads the stored record and tags. In create mode it stops the page once the
 * company count reaches five, and on every request it binds the custom field inputs. On submit,
 * btnSubmit_Click creates or updates the row, then uses the resulting id to store custom field
 * values, tags and the assignee before redirecting to the view page. Database reads share the
 * page's Cmd and Cn, so each caller sets CommandText and parameters itself.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ZendeBex.BusinessLayer;
using NorviNix;
using NorviNix;

namespace ZendeBex
{
    public class CompanyEdit : CRMEntityEditPage
    {
        /// <summary>
        /// Read again from the query string on every request, postbacks included, so the click
        /// handlers see it. It is 0 for a new company until btnSubmit_Click assigns the created id.
        /// </summary>
        protected int _companyId;

        protected Label lblTitle;
        protected RequiredFieldValidator rqvName;
        protected TextBox tbName;
        protected CustomValidator cvldUnqueName;
        protected TagsTextBox tbTags;
        protected DropDownList ddlAssignTo;
        protected TextBox tbEmail;
        protected TextBox tbWebsite;
        protected TextBox tbPhone;
        protected TextBox tbMobilePhone;
        protected TextBox tbFax;
        protected TextBox tbAddress1;
        protected TextBox tbAddress2;
        protected TextBox tbCity;
        protected TextBox tbStateRegion;
        protected DropDownList ddlCountry;
        protected TextBox tbPostalCode;
        protected TextBox tbComments;
        protected Button btnSubmit;
        protected Button btnDelete;
        protected Repeater rptCustomFields;
        protected HtmlTable tblImage;
        protected FileUpload fileImage;
        protected Button btnUpload;

        protected void Page_Load(object sender, EventArgs e)
        {
            ActiveMenuElement = MenuElements.Companies;

            // The user list is kept in view state on postbacks. It must be filled before GetData
            // so the stored assignee can be selected.
            if (!IsPostBack)
                FillUsersDropDown(ddlAssignTo);

            if (Request.QueryString["CompanyID"] != null)
            {
                _companyId = int.Parse(Request.QueryString["CompanyID"]);
                // Delete is offered only to admins, and only for an existing company.
                btnDelete.Visible = this.IsAdmin;
                if (!IsPostBack)
                    GetData();
            }
            else
            {
                btnDelete.Visible = false;
                // A company without an id cannot have an image yet, so the upload table is hidden.
                tblImage.Visible = false;

                // If the count query throws, count stays 0 and the form is shown as usual.
                Cmd.CommandText = "SELECT COUNT(CompanyID) FROM crmCompanies";
                Cn.Open();
                var count = 0;
                try
                {
                    count = Convert.ToInt32(Cmd.ExecuteScalar());
                }
                catch
                {
                }
                Cn.Close();
                
                // With five or more companies the response ends after the message, so the form is
                // never rendered and cannot be posted for a sixth.
                if (count >= 5)
                {
                    Response.Write("Only 5 companies are allowed in the trial version.");
                    Response.End();
                }
            }

            // Runs on postbacks too, so the custom field inputs exist when their posted values are
            // read on submit.
            ShowCustomFields();
        }

        private void GetData()
        {
            Cmd.CommandText = "SELECT * FROM crmCompanies WHERE CompanyID=@CompanyID";
            Cmd.Parameters.AddWithValue("@CompanyID", _companyId);

            Cn.Open();
            var dr = Cmd.ExecuteReader();
            if (dr.Read())
            {
                this.tbAddress1.Text = dr["Address1"].ToString();
                this.tbAddress2.Text = dr["Address2"].ToString();
                this.tbName.Text = dr["Name"].ToString();
                this.tbEmail.Text = dr["Email"].ToString();
                this.tbWebsite.Text = dr["Website"].ToString();
                this.tbPhone.Text = dr["Phone"].ToString();
                this.tbFax.Text = dr["Fax"].ToString();
                this.tbMobilePhone.Text = dr["MobilePhone"].ToString();
                this.tbPostalCode.Text = dr["PostalCode"].ToString();
                this.tbStateRegion.Text = dr["StateRegion"].ToString();
                this.tbCity.Text = dr["City"].ToString();
                // Setting SelectedValue needs the stored value to be one of the list's items; the
                // same holds for the assignee below.
                this.ddlCountry.SelectedValue = dr["Country"].ToString();
                this.tbComments.Text = dr["Comments"].ToString();
                this.ddlAssignTo.SelectedValue = dr["AssignedToUserID"].ToString(); 
            }
            dr.Close();


            //tags
            Cmd.Parameters.Clear();
            Cmd.CommandText = "SELECT crmTags.Name FROM crmTags INNER JOIN crmCompanyTags ON crmCompanyTags.TagID=crmTags.TagID WHERE crmCompanyTags.CompanyID=@CompanyID";
            Cmd.Parameters.AddWithValue("@CompanyID", _companyId);
            dr = Cmd.ExecuteReader();
            // Tag names are joined with a comma and a space, for example vip, partner, and placed
            // in tbTags for editing.
            var sbTags = new System.Text.StringBuilder();
            String separator = "";
            while (dr.Read())
            {
                sbTags.Append(separator);
                sbTags.Append(dr["Name"].ToString());
                separator = ", ";
            }
            dr.Close();
            this.tbTags.Text = sbTags.ToString();

            Cn.Close();
        }

        /// <summary>
        /// Deletes the company in _companyId and returns to the list.
        /// </summary>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            Company.DeleteCompany(_companyId);
            Response.Redirect("Companies.aspx");
        }

        private void ShowCustomFields()
        {
            // In create mode this passes 0 as the company id.
            rptCustomFields.DataSource = CustomFields.GetFieldValues(Instance.CurrentInstanceID, _companyId, EntityType.Company, true);
            rptCustomFields.DataBind();
            rptCustomFields.Visible = rptCustomFields.Items.Count > 0;
        }

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            try
            {
                // Image rejections arrive as ArgumentException and their message is written to the
                // response; other exceptions propagate.
                Company.SetCompanyImage(_companyId, fileImage.PostedFile);
            }
            catch (ArgumentException ae)
            {
                Response.Write(ae.Message);
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // Returns early when any validator fails, the unique-name check included.
            if (!this.Page.IsValid)
                return;

            if (_companyId == 0) //new company
            {
                // Address lines and comments are passed untrimmed, while the other text fields are
                // trimmed. CreateCompany takes fax last, after comments.
                _companyId = Company.CreateCompany(
                    Cmd,
                    Instance.CurrentInstanceID,
                    this.tbName.Text.Trim(),
                    this.tbEmail.Text.Trim(),
                    this.tbWebsite.Text.Trim(),
                    this.tbPhone.Text.Trim(),
                    this.tbMobilePhone.Text.Trim(),
                    this.tbAddress1.Text,
                    this.tbAddress2.Text,
                    this.tbCity.Text.Trim(),
                    this.tbStateRegion.Text.Trim(),
                    this.ddlCountry.SelectedValue,
                    this.tbPostalCode.Text.Trim(),
                    this.tbComments.Text,
                    this.tbFax.Text.Trim());
            }
            else
            {
                Company.UpdateCompany(
                    Cmd,
                    _companyId,
                    this.tbName.Text.Trim(),
                    this.tbEmail.Text.Trim(),
                    this.tbWebsite.Text.Trim(),
                    this.tbPhone.Text.Trim(),
                    this.tbMobilePhone.Text.Trim(),
                    this.tbAddress1.Text,
                    this.tbAddress2.Text,
                    this.tbCity.Text.Trim(),
                    this.tbStateRegion.Text.Trim(),
                    this.ddlCountry.SelectedValue,
                    this.tbPostalCode.Text.Trim(),
                    this.tbComments.Text,
                    this.tbFax.Text.Trim());
            }

            // These steps run after the create so that _companyId already holds the new id they
            // need.
            var adHocFields = CustomFields.ReadCustomFieldsFromPostBack(this.Context, true);
            foreach (var id in adHocFields.Keys)
            {
                CustomFields.SetFieldValue(_companyId, EntityType.Company, id, adHocFields[id]);
            }

            TagUtils.TagCompany(tbTags.Text, Instance.CurrentInstanceID, _companyId);

            // An empty selection means no assignee and is passed as null; otherwise the value is
            // parsed as a user id.
            int? selectedUserID = ddlAssignTo.SelectedValue == "" ? (int?)null : int.Parse(ddlAssignTo.SelectedValue);
            Company.AssignCompanyToUser(_companyId, selectedUserID);

            Response.Redirect("CompanyView.aspx?CompanyID=" + _companyId);
        }

        /// <summary>
        /// args.IsValid is true only when GetCompanyByName returns no id. The current id is passed
        /// in edit mode and null in create mode.
        /// </summary>
        protected void cvldUnqueName_ServerValidate(object source, ServerValidateEventArgs args)
        {
            var companyID =
                Company.GetCompanyByName(Cmd, tbName.Text, Instance.CurrentInstanceID, _companyId != 0 ? _companyId : (int?)null);
            args.IsValid = companyID == null;
        }

        protected string RenderCustomFieldInput(Object fieldType, Object fieldId, object value)
        {
            // Thin wrapper for the repeater markup, with both trailing flags false.
            return CustomFields.RenderCustomFieldInput(fieldType, fieldId, value, false,false);
        }

    }
}

/*
 * Lists the current instance's companies in a paged repeater, filtered by the TagID and AssignedTo
 * query strings and sorted by the sort query string, and lets the user choose which columns and
 * custom fields to show. Page_Load either streams a CSV download for admins and stops, or binds
 * everything on the first request. Postback handlers first change state, by saving column settings
 * or deleting companies, and then rebind through BindEverything. The grid and the export fetch
 * rows through Company.GetCompanies with the same filters, and both fill CustomFieldsShown with
 * the custom fields in use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ZendeBex.BusinessLayer;
using System.Data.Sql;
using System.Data.SqlClient;
using NorviNix;
using NorviNix;

namespace ZendeBex
{
    public class Companies : CRMEntityListPage
    {
        /// <summary>
        /// Filled as an out argument by each Company.GetCompanies call, so it reflects the most
        /// recent fetch; it stays null until the grid or the export has run.
        /// </summary>
        protected List<string> CustomFieldsShown;
        /// <summary>
        /// Custom field definitions for companies, fetched again on every BindEverything and bound
        /// to the column chooser repeater.
        /// </summary>
        private DataTable _companiesCustomFields;

        protected Label lnkNewCompany;
        protected CheckBox cbShowEmailColumn;
        protected CheckBox cbShowPhoneColumn;
        protected CheckBox cbShowFaxColumn;
        protected CheckBox cbShowAddrColumn;
        protected CheckBox cbShowCityColumn;
        protected CheckBox cbShowStateColumn;
        protected CheckBox cbShowCountryColumn;
        protected CheckBox cbShowLastNoteColumn;
        protected CheckBox cbShowAssigneeColumn;
        protected Repeater rptShowCustomFields;
        protected Button btnSaveColumns;
        protected Label lnkImport;
        protected Label lblExport;
        protected Label lblTags;
        protected HtmlGenericControl tdTags;
        protected HtmlGenericControl spanNoTags;
        protected HtmlAnchor lnkShowAll;
        protected HtmlAnchor lnkAssignedToMe;
        protected Repeater rptCompanies;
        protected HtmlGenericControl spanNoCompanies;
        protected Button btnDel;

        protected void Page_Load(object sender, EventArgs e)
        {
            ActiveMenuElement = MenuElements.Companies;
            // The export branch runs before any control setup and returns, because ExportToCsv
            // ends the response; a non-admin asking for CSV=1 falls through to the normal list.
            if (Request.QueryString["CSV"] == "1" && this.IsAdmin)
            {
                ExportToCsv(Request.QueryString["sort"]);
                return;
            }

            // "Show all" only makes sense while a tag filter is active, and "Assigned to me" is
            // hidden once an assignee filter is already applied. Its link carries no other query
            // string, so following it drops any tag filter or sort.
            lnkShowAll.Visible = Request.QueryString["TagID"] != null;
            lnkAssignedToMe.Visible = Request.QueryString["AssignedTo"] == null;
            lnkAssignedToMe.HRef = "?AssignedTo=" + CurrentUserID;

            // Binding only on the first request leaves posted data intact for the click handlers,
            // which rebind themselves after they change state.
            if(!IsPostBack)
                BindEverything();
        }

        /// <summary>
        /// Called on the first load and after every postback action, so the page shows data read
        /// after the change. The custom field chooser is bound first, then the grid, then the
        /// column checkboxes are set from the current user's stored settings.
        /// </summary>
        protected void BindEverything()
        {
            _companiesCustomFields = CustomFields.GetFieldsForCompaniesOrContacts(Instance.CurrentInstanceID, true, false, false);
            rptShowCustomFields.DataSource = _companiesCustomFields;
            rptShowCustomFields.DataBind();

            BindCompaniesGrid(Request.QueryString["sort"]);

            cbShowAddrColumn.Checked = CurrUserColsSettings.ShowAddressColumn;
            cbShowAssigneeColumn.Checked = CurrUserColsSettings.ShowAssigneeColumn;
            cbShowCityColumn.Checked = CurrUserColsSettings.ShowCityColumn;
            cbShowStateColumn.Checked = CurrUserColsSettings.ShowStateColumn;
            cbShowCountryColumn.Checked = CurrUserColsSettings.ShowCountryColumn;
            cbShowEmailColumn.Checked = CurrUserColsSettings.ShowEmailColumn;
            cbShowFaxColumn.Checked = CurrUserColsSettings.ShowFaxColumn;
            cbShowLastNoteColumn.Checked = CurrUserColsSettings.ShowLastNoteColumn;
            cbShowPhoneColumn.Checked = CurrUserColsSettings.ShowPhoneColumn;
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // The template puts {0} into the TagID query string of each link, so clicking a tag
            // reloads this page filtered by that tag. When the returned string is empty, tdTags
            // keeps the markup declared for it.
            var tagCloudHtml = TagUtils.GetTagCloudHTML(TagUtils.GetAllCompanyTags(Instance.CurrentInstanceID),
                "<a href=\"Companies.aspx?TagID={0}\" {2}>{1} ({3})</a> ");
            if (!string.IsNullOrEmpty(tagCloudHtml))
                tdTags.InnerHtml = tagCloudHtml;
        }

        /// <summary>
        /// Called from the repeater markup. The cast needs the bound value to be a boxed int, so a
        /// CompanyID column of another numeric type would throw InvalidCastException.
        /// </summary>
        protected string GetAvatarImagePath(object oCompanyId)
        {
            return Company.GetCompanyImagePath((int)oCompanyId, Cmd);
        }

        #region Grid

        /// <summary>
        /// Fetches the filtered, sorted companies with the user's chosen custom field columns. It
        /// then hands the table to MakePagedDataSource, which also sets _pagerString for the pager,
        /// and binds the current page. When that page has no rows, the repeater is hidden and the
        /// empty-list message is shown instead.
        /// </summary>
        private void BindCompaniesGrid(string sortColumnName)
        {
            var companiesTable = Company.GetCompanies(Instance.CurrentInstanceID,
                out CustomFieldsShown,
                Request.QueryString["TagID"], Request.QueryString["AssignedTo"],
                sortColumnName, CurrUserColsSettings.CustomFieldsToShowInCompanies);
            rptCompanies.DataSource = MakePagedDataSource(rptCompanies, companiesTable, out _pagerString);
            rptCompanies.DataBind();

            rptCompanies.Visible = rptCompanies.Items.Count > 0;
            spanNoCompanies.Visible = !rptCompanies.Visible;
        }

        #endregion

        /// <summary>
        /// Writes every matching company as one CSV line of fourteen quoted fields in a fixed
        /// order, the last being the company's tags. No header row is written, and the custom
        /// fields in CustomFieldsShown are not exported. The column order matches the positions
        /// CompanyImportCSV reads, so an exported file can be imported back.
        /// </summary>
        private void ExportToCsv(string sortColumnName)
        {
            var oDataTable = Company.GetCompanies(Instance.CurrentInstanceID,
                out CustomFieldsShown,
                Request.QueryString["TagID"], Request.QueryString["AssignedTo"],
                sortColumnName, CurrUserColsSettings.CustomFieldsToShowInCompanies);

            // Clearing drops anything already buffered, so the download holds only CSV data.
            Response.Clear();
            Response.ContentType = "text/csv";
            Response.AddHeader("Content-Disposition", "attachment;filename=companies.csv");
            int iRowCount = 0;
            foreach (DataRow dataRow in oDataTable.Rows)
            {
                // The separator is written before every row except the first, so lines are
                // CRLF-separated with no trailing line break; an empty table gives an empty file.
                if (iRowCount != 0)
                    Response.Write("\r\n");

                iRowCount++;
                Response.Write("\"");
                // Each value is wrapped in quotes and its embedded quotes are doubled, so Acme
                // "West" is written as "Acme ""West""". This keeps commas and quotes inside one
                // field.
                Response.Write(dataRow["Name"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["Email"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["Website"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["Phone"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["Fax"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["MobilePhone"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["Address1"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["Address2"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["City"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["StateRegion"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["Country"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["PostalCode"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                Response.Write(dataRow["Comments"].ToString().Replace("\"", "\"\""));
                Response.Write("\",\"");
                // Tags cost one extra lookup per row through the page's shared Cmd.
                Response.Write(TagUtils.GetCompanyTagsString(Convert.ToInt32(dataRow["CompanyID"]), Cmd).Replace("\"", "\"\""));
                Response.Write("\"");
            }

            // Ending the response stops the page lifecycle, so no page markup is appended to the
            // file.
            Response.End();
        }

        /// <summary>
        /// Copies the checkboxes into the user's column settings, rebuilds the custom field list
        /// from the posted form, saves and rebinds.
        /// </summary>
        protected void btnSaveColumns_Click(object sender, EventArgs e)
        {
            CurrUserColsSettings.ShowAddressColumn = this.cbShowAddrColumn.Checked;
            CurrUserColsSettings.ShowAssigneeColumn = this.cbShowAssigneeColumn.Checked;
            CurrUserColsSettings.ShowCityColumn = this.cbShowCityColumn.Checked;
            CurrUserColsSettings.ShowStateColumn = this.cbShowStateColumn.Checked;
            CurrUserColsSettings.ShowCountryColumn = this.cbShowCountryColumn.Checked;
            CurrUserColsSettings.ShowEmailColumn = this.cbShowEmailColumn.Checked;
            CurrUserColsSettings.ShowFaxColumn = this.cbShowFaxColumn.Checked;
            CurrUserColsSettings.ShowLastNoteColumn = this.cbShowLastNoteColumn.Checked;
            CurrUserColsSettings.ShowPhoneColumn = this.cbShowPhoneColumn.Checked;

            // The list is cleared and rebuilt because unchecked inputs are not posted at all. Only
            // a form key showCustomFields{id} with the value 1 adds its id: showCustomFields12=1
            // adds 12, while a key whose suffix is not an integer is ignored.
            CurrUserColsSettings.CustomFieldsToShowInCompanies.Clear();
            foreach (string formKey in Request.Form.Keys)
            {
                if (formKey.StartsWith("showCustomFields"))
                {
                    int fieldId = 0;
                    if (Int32.TryParse(formKey.Substring("showCustomFields".Length), out fieldId))
                        if (Request.Form["showCustomFields" + fieldId] == "1")
                            CurrUserColsSettings.CustomFieldsToShowInCompanies.Add(fieldId);
                }
            }
            // Saving comes before BindEverything, so the grid fetch already uses the new custom
            // field list.
            CurrUserColsSettings.SaveToDatabase();

            BindEverything();
        }


        /// <summary>
        /// Deletes each company whose posted checkbox cbDel{id} carries the value 1, then rebinds.
        /// The 5 passed to Substring is the length of cbDel, so cbDel42 yields 42. Companies are
        /// deleted one at a time, so an exception partway through leaves the earlier deletions in
        /// place.
        /// </summary>
        protected void btnDel_Click(object sender, EventArgs e)
        {
            foreach (string formKey in Request.Form.Keys)
            {
                if (formKey.StartsWith("cbDel"))
                {
                    int companyId = 0;
                    if (Int32.TryParse(formKey.Substring(5), out companyId))
                        if (Request.Form["cbDel" + companyId] == "1")
                            Company.DeleteCompany(companyId);
                }
            }

            BindEverything();
        }
    }
}

/*
 * Provides a base user control for grids that belong to a parent contact, company or project: it
 * renders each row's "regarding" links and reads the attach-to choices from the posted form.
 * Callers set EntityType and EntityId, which default to None and null, and the Show flags before
 * load. OnLoad finds a "ddlProjects" child and, when ShowAttachToProject is set, fills it with the
 * parent's projects. It keeps that dropdown in _ddlProjects so ProjectToAttachTo can read its
 * posted value later. The attach-to properties parse posted form fields and give null when the
 * request is not a postback or the text doesn't parse.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    /// <summary>
    /// Base class for CRM's grid control. It holds information about parent entity (contact or company)
    /// </summary>
    public class CRMGridControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// EntityType picks which parent FillProjects filters by; when it is Company or Contact,
        /// EntityId must have a value because FillProjects reads EntityId.Value.
        /// </summary>
        public EntityType EntityType { get; set; }
        public int? EntityId { get; set; }
        public bool ReadOnly { get; set; }
        public bool ShowContactLinks { get; set; }
        public bool ShowCompanyLinks { get; set; }
        public bool ShowProjectLinks { get; set; }
        public bool ShowAttachToContactOrCompany { get; set; }
        public bool ShowAttachToProject { get; set; }

        /// <summary>
        /// Subclasses bind from this table, as Projects1.DataBind does.
        /// </summary>
        public DataTable DataSourceTable { get; set; }

        public CRMGridControl()
        {
            EntityId = null;
            EntityType = EntityType.None;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // If no "ddlProjects" child is found, _ddlProjects is null, FillProjects returns at
            // once and ProjectToAttachTo gives null.
            _ddlProjects = this.FindControl("ddlProjects") as DropDownList;

            if (ShowAttachToProject)
                FillProjects(_ddlProjects);
        }

        /// <summary>
        /// returns string like "2 days ago", "yesterday", etc
        /// </summary>
        /// <param name="date">date to convert</param>
        /// <returns></returns>
        public static string GetDateDayName(object date)
        {
            // Compares against the date part of VariousUtils.GetCurrTime, so the time of day does
            // not change the label.
            return StringUtils.GetDateDayName(date, VariousUtils.GetCurrTime().Date, "Today", "Yesterday", "Tomorrow", false);
        }

        public string GetCompanyOrContactOrProjectLink(Object dataItem)
        {
            // Returns early when all three link kinds are off, before any row is inspected.
            if (!ShowContactLinks && !ShowCompanyLinks && !ShowProjectLinks)
                return "";

            // Any data item that is not a DataRowView yields an empty string.
            var row = dataItem as DataRowView;

            if (row == null)
                return "";

            var result = new StringBuilder();
            result.Append("regarding&nbsp;");

            // Each link needs its column, a non-empty value (DBNull turns into "") and its Show
            // flag; hasContact is kept so a following company link can be bracketed.
            bool hasContact = row.Row.Table.Columns.Contains("ContactID") && row["ContactID"].ToString()!="" && ShowContactLinks;
            if (hasContact)
            {
                // Pages of the Tasks type add "&Tasks=1" to every link; names are HTML-encoded,
                // while IDs go in as stored.
                result.Append(string.Format("<a href='ContactView.aspx?ContactID={0}{1}'>{2}&nbsp;{3}</a> ", row["ContactID"],
                                            (this is Tasks ? "&Tasks=1" : ""), HttpUtility.HtmlEncode(row["FirstName"].ToString()), HttpUtility.HtmlEncode(row["LastName"].ToString())));
            }

            if (row.Row.Table.Columns.Contains("CompanyID") && row["CompanyID"].ToString() != "" && ShowCompanyLinks)
            {
                var c = string.Format("<a href='CompanyView.aspx?CompanyID={0}{1}'>{2}</a>", row["CompanyID"],
                                      (this is Tasks ? "&Tasks=1" : ""), HttpUtility.HtmlEncode(row["CompanyName"].ToString()).Replace(" ", "&nbsp;"));
                // Example: contact "Ann Lee" plus company "Acme Inc" gives "regarding&nbsp;<a
                // …>Ann&nbsp;Lee</a> (<a …>Acme&nbsp;Inc</a>)".
                if (hasContact)
                    c = "(" + c + ")";

                result.Append(c);
            }

            if (row.Row.Table.Columns.Contains("ProjectID") && row["ProjectID"].ToString() != "" && ShowProjectLinks)
            {
                result.Append(string.Format("<a href='ProjectView.aspx?ProjectID={0}{1}'>{2}&nbsp;project</a> ", row["ProjectID"],
                    (this is Tasks ? "&Tasks=1" : ""), HttpUtility.HtmlEncode(row["ProjectName"].ToString()).Replace(" ", "&nbsp;")));
            }

            // If no link was appended, the buffer holds only the prefix, so an empty string is
            // returned instead of a bare "regarding".
            if (result.ToString() == "regarding&nbsp;")
                return "";
            else
                return result.ToString();
        }

        private DropDownList _ddlProjects;
        protected DateTime RunningDate = DateTime.MinValue;

        protected void FillProjects(DropDownList ddlProjects)
        {
            if (ddlProjects == null)
                return;

            // Zero is passed for whichever of company and contact is not the parent; with
            // EntityType None or Project, both are zero.
            var company_id = 0;
            var contact_id = 0;
            if (EntityType == EntityType.Company)
                company_id = EntityId.Value;

            if (EntityType == EntityType.Contact)
                contact_id = EntityId.Value;

            // The "none" entry with value "0" goes first; ProjectToAttachTo turns a posted 0 back
            // into null.
            ddlProjects.Items.Add(new ListItem("none", "0"));

            // The command is disposed when the using block ends, after every row has been copied
            // into a list item.
            using (var cmd = DBUtils.GetNewCommandObject(null))
            {
                foreach (DataRow row in BusinessLayer.Project.GetProjectsSimple(cmd, Instance.CurrentInstanceID, company_id, contact_id).Rows)
                {
                    ddlProjects.Items.Add(new ListItem(row["Name"].ToString(),
                                                        row["ProjectID"].ToString()));
                }
            }
        }

        public int? CompanyToAttachTo
        {
            get
            {
                int? id = null;
                // Reads only on postback and only when the field was posted; the empty catch turns
                // non-numeric text into null.
                if (IsPostBack && Request.Form["inputAttachToCompany"] != null)
                {
                    try
                    {
                        id = int.Parse(Request.Form["inputAttachToCompany"]);
                    }
                    catch
                    {
                    }
                }
                return id;
            }
        }

        public int? ContactToAttachTo
        {
            get
            {
                int? id = null;
                // There is no presence check here, but a missing field makes int.Parse throw, and
                // the catch swallows that, so the result is still null.
                if (IsPostBack)
                {
                    try
                    {
                        id = int.Parse(Request.Form["inputAttachToContact"]);
                    }
                    catch
                    {
                    }
                }
                return id;
            }
        }

        public int? ProjectToAttachTo
        {
            get
            {
                int? id = null;
                if (IsPostBack)
                {
                    if (_ddlProjects != null)
                    {
                        try
                        {
                            // Reads the raw posted value by UniqueID; the "none" entry posts 0,
                            // which the next line maps to null.
                            id = int.Parse(Request.Form[_ddlProjects.UniqueID]);
                            id = id == 0 ? null : id;
                        }
                        catch
                        {
                        }
                    }
                }
                return id;
            }
        }
    }
}

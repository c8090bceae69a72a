/*
 * Lists the current instance's projects in a repeater, filtered by query string. Closed=1 includes
 * closed projects, AssignedTo takes a user id, and TagID takes a tag id. Page_Load sets up the
 * filter links and binds the list, and Page_PreRender fills in the tag cloud.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public class Projects : CRMPage
    {
        protected bool _showClosed;

        protected HtmlGenericControl tdTags;
        protected HtmlAnchor lnkShowAll;
        protected HtmlAnchor lnkAssignedToMe;
        protected Repeater rptProjects;
        protected HtmlGenericControl spanNoProjects;

        protected void Page_Load(object sender, EventArgs e)
        {
            ActiveMenuElement = MenuElements.Projects;

            _showClosed = Request.QueryString["Closed"] == "1";

            lnkShowAll.Visible = Request.QueryString["TagID"] != null;
            lnkAssignedToMe.Visible = Request.QueryString["AssignedTo"] == null;
            // The "assigned to me" link keeps the Closed flag but drops any TagID filter.
            lnkAssignedToMe.HRef = "?AssignedTo=" + CurrentUserID + (_showClosed ? "&Closed=1" : "");

            BindProjectsGrid();
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            var tagCloudHtml = TagUtils.GetTagCloudHTML(TagUtils.GetAllProjectTags(Instance.CurrentInstanceID),
                "<a href=\"Projects.aspx?TagID={0}\" {2}>{1} ({3})</a> ");
            // When the cloud comes back empty, tdTags keeps whatever markup it already had.
            if (!string.IsNullOrEmpty(tagCloudHtml))
                tdTags.InnerHtml = tagCloudHtml;
        }

        private void BindProjectsGrid()
        {
            // A missing or empty value means no filter, while a non-numeric value makes int.Parse
            // throw.
            int? assignedTo = string.IsNullOrEmpty(Request.QueryString["AssignedTo"]) ? (int?)null : int.Parse(Request.QueryString["AssignedTo"]);
            int? tagId = string.IsNullOrEmpty(Request.QueryString["TagID"]) ? (int?)null : int.Parse(Request.QueryString["TagID"]);

            rptProjects.DataSource = Project.GetProjectsDetailed(Instance.CurrentInstanceID, _showClosed, assignedTo, tagId);
            rptProjects.DataBind();

            // An empty result hides the repeater and shows the no-projects message instead.
            rptProjects.Visible = rptProjects.Items.Count > 0;
            spanNoProjects.Visible = !rptProjects.Visible;
        }
    }
}

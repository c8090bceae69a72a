/*
 * Shows one user's profile page within the current instance, with counts of the companies,
 * contacts and projects assigned to that user. Page_Load and the three count helpers share the
 * page's Cmd and Cn, so each helper clears parameters and must run while Cn is open.
 */
using System;
using NorviNix;
using System.Data.SqlClient;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ZendeBex
{
	public partial class ViewUser : CRMPage
	{
		int _viewedUserID;

		protected void Page_Load(object sender, EventArgs e)
		{
			ActiveMenuElement = MenuElements.NONE;


			// A missing or non-numeric UserID ends the response with a plain message.
			try { _viewedUserID = int.Parse(Request.QueryString["UserID"]); }
			catch
			{
				Response.Write("Wrong user id passed");
				Response.End();
				return;
			}

			bool isCurrentUser = CurrentUserID == _viewedUserID;

			Cmd.CommandText = @"SELECT crmUsers.Username, crmUsers.Phone, crmUsers.Location, crmUsers.FirstName,
                crmUsers.LastName, crmUsers.Notes, crmUsers.email, crmUsers.LastSeen, crmUsers.IPAddress
                FROM crmUsers
                WHERE crmUsers.InstanceID=@InstanceID AND crmUsers.UserID=@UserID";
			Cmd.Parameters.Clear();
			Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
			Cmd.Parameters.AddWithValue("@UserID", _viewedUserID);

			Cn.Open();

			SqlDataReader rdr = Cmd.ExecuteReader();

			// If no row matches this instance and id, the labels keep their defaults, yet the
			// counts and edit link are still set below.
			if (rdr.Read())
			{
				lblUsername.Text = Server.HtmlEncode(rdr["Username"].ToString());
				lblFirstName.Text = Server.HtmlEncode(rdr["FirstName"].ToString());
				lblLastName.Text = Server.HtmlEncode(rdr["LastName"].ToString());
				// Line breaks become <br/> only after encoding, so the tags survive while note
				// text stays escaped.
				lblNotes.Text = Server.HtmlEncode(rdr["Notes"].ToString()).Replace("\n", "<br/>");
				lblPhoneValue.Text = Server.HtmlEncode(rdr["Phone"].ToString());
				lblLocationValue.Text = Server.HtmlEncode(rdr["Location"].ToString());
				lblLastSeenValue.Text = rdr["LastSeen"] == DBNull.Value ? "" : ((DateTime)rdr["LastSeen"]).ToString();
				lblIPValue.Text = Server.HtmlEncode(rdr["IPAddress"].ToString());

				lblLastSeen.Visible = lblLastSeenValue.Visible = lblIP.Visible = lblIPValue.Visible = IsAdmin;

				// The email is shown and linked only for admins or the user viewing their own
				// profile; anyone else sees a masked, disabled link.
				if (IsAdmin || isCurrentUser)
				{
					lnkEmail.InnerText = rdr["email"].ToString();
					lnkEmail.HRef = string.Format("mailto:{0}", rdr["email"]);
				}
				else
				{
					lnkEmail.InnerHtml = "******";
					lnkEmail.Disabled = true;
				}
			}
			// The reader is closed before the count queries reuse the same command and connection.
			rdr.Close();

			//links below

			//companies
			lnkUserCompanies.HRef = "Companies.aspx?AssignedTo=" + _viewedUserID;
			lnkUserCompanies.InnerText = GetAssignedCompaniesCount(_viewedUserID).ToString();

			//contacts
			lnkUserContacts.HRef = "Contacts.aspx?AssignedTo=" + _viewedUserID;
			lnkUserContacts.InnerText = GetAssignedContactsCount(_viewedUserID).ToString();

			//projects
			lnkUserProjects.HRef = "Projects.aspx?AssignedTo=" + _viewedUserID;
			lnkUserProjects.InnerText = GetAssignedProjectsCount(_viewedUserID).ToString();

			lnkEdit.Visible = IsAdmin || isCurrentUser;

			// A Current query value always points the edit link to EditProfile.aspx. Without it,
			// admins get AdminEditUser.aspx for this id and the user themself gets
			// EditProfile.aspx. Anyone else has the link hidden already.
			if (Request.QueryString["Current"] != null)
				lnkEdit.HRef = "EditProfile.aspx";
			else
				if (IsAdmin)
					lnkEdit.HRef = "AdminEditUser.aspx?UserID=" + _viewedUserID;
				else
					if (isCurrentUser)
						lnkEdit.HRef = "EditProfile.aspx";

			Cn.Close();
		}


		private int GetAssignedCompaniesCount(int assignedToUserID)
		{
			Cmd.Parameters.Clear();
			Cmd.CommandText = @"SELECT Count(CompanyID) FROM crmCompanies WHERE InstanceID=@InstanceID and AssignedToUserID=@AssignedToUserID";
			Cmd.Parameters.AddWithValue("@AssignedToUserID", assignedToUserID);
			Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
			return Convert.ToInt32(Cmd.ExecuteScalar());
		}

		private int GetAssignedContactsCount(int assignedToUserID)
		{
			Cmd.Parameters.Clear();
			Cmd.CommandText = @"SELECT Count(ContactID) FROM crmContacts WHERE InstanceID=@InstanceID and AssignedToUserID=@AssignedToUserID";
			Cmd.Parameters.AddWithValue("@AssignedToUserID", assignedToUserID);
			Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
			return Convert.ToInt32(Cmd.ExecuteScalar());
		}

		private int GetAssignedProjectsCount(int assignedToUserID)
		{
			Cmd.Parameters.Clear();
			Cmd.CommandText = @"SELECT Count(ProjectID) FROM crmProjects WHERE InstanceID=@InstanceID and AssignedToUserID=@AssignedToUserID";
			Cmd.Parameters.AddWithValue("@AssignedToUserID", assignedToUserID);
			Cmd.Parameters.AddWithValue("@InstanceID", NorviNix.Instance.CurrentInstanceID);
			return Convert.ToInt32(Cmd.ExecuteScalar());
		}
	}
}

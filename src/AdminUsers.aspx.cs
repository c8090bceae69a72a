/*
 * Lists the current instance's users in a grid and bulk-adds users from an uploaded CSV file.
 * Page_Load binds the grid on every request. The upload handler binds it again after adding, so
 * new users appear in the same response.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Cryptography;
using System.IO;
using NorviNix;
using ZendeBex.BusinessLayer;
using NorviNix.Csv;

namespace ZendeBex
{
    public class AdminUsers : CRMAdminSortablePage
	{
		protected System.Web.UI.WebControls.Label lblUsers;
		protected System.Web.UI.WebControls.DataGrid gridUsers;

		protected System.Web.UI.WebControls.Label lblAdd;
		protected System.Web.UI.WebControls.FileUpload csvFile;
		protected System.Web.UI.WebControls.Button btnUpload;

		#region Page_Load

		protected void Page_Load(object sender, System.EventArgs e)
		{
			BindUsersGrid();
		}
		#endregion

		private void BindUsersGrid()
		{
			// The reader is bound straight to the grid, so DataBind must finish before the
			// connection is closed.
			Cmd.CommandText = "SELECT * FROM crmUsers WHERE InstanceID=" + Instance.CurrentInstanceID;
			Cn.Open();
			gridUsers.DataSource = Cmd.ExecuteReader();
			gridUsers.DataBind();
			Cn.Close();
		}

		protected void btnUpload_Click(object sender, System.EventArgs e)
		{
			if (Request.Files.Count != 0)
			{
				var csv = new CsvReader(new StreamReader(Request.Files[0].InputStream), false);

				// Columns are read by position: first name, last name, email, username, password.
				while (csv.ReadNextRecord())
				{
					string firstName = "", lastName = "", email = "", username = "", password = "";

					// A short row leaves the remaining fields as empty strings instead of stopping
					// the import.
					try
					{
						firstName = csv[0];
						lastName = csv[1];
						email = csv[2];
						username = csv[3];
						password = csv[4];
					}
					catch //wrong empty names or something
					{
					}

					try
					{
						// An ArgumentException for one row is swallowed so the loop moves on to
						// the next row; any other exception stops the import.
						BusinessLayer.User.AddNewUser(username, password, email, firstName, lastName, "", "", Instance.CurrentInstanceID);
					}
					catch (ArgumentException) { }
				}
			}

			BindUsersGrid();
		} 

	}
}

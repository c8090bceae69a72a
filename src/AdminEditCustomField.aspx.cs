/*
 * Shows the stored settings of one custom field, chosen by the FieldID query value, in an edit
 * form. Page_Load loads the row only on the first request, so postbacks keep whatever the form
 * holds. The save and edit-options buttons both write a disabled-feature message and end the
 * response.
 */
namespace ZendeBex
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Data.SqlClient;
	using ZendeBex.BusinessLayer;

	public class AdminEditCustomField : CRMAdminPage
	{
		private int _fieldId;
		#region User Interface Controls

		protected Label lblCustomFields;
		protected Label lblEdit;
		protected Label lblName;
		protected TextBox tbName;
		protected Label lblType;
		protected DropDownList ddlType;
		protected Button btnEditOptions;
		protected CheckBox cbMandatory;
		protected CheckBox cbUsedForCompanies;
		protected CheckBox cbUsedForContacts;
		protected CheckBox cbUsedForProjects;
		protected Label lblOrderBy;
		protected TextBox tbOrderBy;
		protected Button btnSave;

		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
			// int.Parse throws on a missing or non-numeric FieldID, on every request.
			_fieldId = int.Parse(Request.QueryString["FieldID"]);

			if (!IsPostBack)
				GetFieldInfo();
		}

		/// <summary>
		/// Uses the Cmd and Cn members of the base page and opens and closes the connection around
		/// a single read; with no matching row the controls keep their markup defaults.
		/// </summary>
		private void GetFieldInfo()
		{
			Cmd.CommandText = "SELECT * FROM crmCustomFields WHERE FieldID=" + _fieldId;
			Cn.Open();
			SqlDataReader reader = Cmd.ExecuteReader();

			if (reader.Read())
			{
				tbName.Text = reader["FieldName"].ToString();
				// Setting SelectedValue to a type not present in the list throws
				// ArgumentOutOfRangeException.
				ddlType.SelectedValue = reader["Type"].ToString();
				// The bool casts need non-null bit columns; a DBNull value throws
				// InvalidCastException.
				cbUsedForCompanies.Checked = (bool)reader["UsedForCompanies"];
				cbUsedForContacts.Checked = (bool)reader["UsedForContacts"];
				cbUsedForProjects.Checked = (bool)reader["UsedForProjects"];
				tbOrderBy.Text = reader["OrderByNumber"].ToString();
				cbMandatory.Checked = (bool)reader["Mandatory"];
			}
			reader.Close();
			Cn.Close();
		}

		private void SaveChanges()
		{
			int orderNum = 0;
			if (!int.TryParse(tbOrderBy.Text, out orderNum))
				return;

			Cmd.CommandText = "UPDATE crmCustomFields SET FieldName=@FieldName, Type=@Type, UsedForCompanies=@UsedForCompanies, UsedForContacts=@UsedForContacts, UsedForProjects=@UsedForProjects, OrderByNumber=@OrderByNumber, Mandatory=@Mandatory WHERE FieldID=" + _fieldId;
			Cmd.Parameters.Clear();
			Cmd.Parameters.AddWithValue("@FieldName", tbName.Text.Trim());
			Cmd.Parameters.AddWithValue("@Type", int.Parse(ddlType.SelectedValue));
			Cmd.Parameters.AddWithValue("@OrderByNumber", orderNum);
			Cmd.Parameters.AddWithValue("@Mandatory", cbMandatory.Checked);
			Cmd.Parameters.AddWithValue("@UsedForCompanies", cbUsedForCompanies.Checked);
			Cmd.Parameters.AddWithValue("@UsedForContacts", cbUsedForContacts.Checked);
			Cmd.Parameters.AddWithValue("@UsedForProjects", cbUsedForProjects.Checked);
			Cn.Open();
			Cmd.ExecuteNonQuery();
			Cn.Close();
		}

		protected void btnEditOptions_Click(object sender, System.EventArgs e)
		{
			Response.Write("Editing a custom field is disabled in the TRIAL/DEMO version.");
			Response.End();
		}

		protected void btnSave_Click(object sender, System.EventArgs e)
		{
			Response.Write("Editing a custom field is disabled in the TRIAL/DEMO version.");
			Response.End();
		}
	}
}

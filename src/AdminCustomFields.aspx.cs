/*
 * Lists the custom fields of the current instance in a grid and attaches a delete confirmation to
 * each row. The grid is rebound on every load and hidden when the instance has no fields. The grid
 * command and the add button only write a disabled-feature message and end the response.
 */
namespace ZendeBex
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Data.SqlClient;
	using ZendeBex.BusinessLayer;
	using NorviNix;

	public class AdminCustomFields : CRMAdminPage
	{
		#region User Interface Controls

		protected Label lblCustomFields;
		protected DataGrid gridCustomFields;
		protected Label lblCreateNew;
		protected TextBox tbFieldName;
		protected Label lblType;
		protected DropDownList ddlType;
		protected CheckBox cbMandatory;
		protected CheckBox cbUsedForCompanies;
		protected CheckBox cbUsedForContacts;
		protected CheckBox cbUsedForProjects;
		protected Button btnAddField;

		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
			BindFieldsGrid();
		}

		private void BindFieldsGrid()
		{
			gridCustomFields.DataSource = CustomFields.GetFields(Instance.CurrentInstanceID);
			gridCustomFields.DataBind();
			// Items.Count is read after DataBind, so an empty result hides the whole grid, header
			// included.
			gridCustomFields.Visible = gridCustomFields.Items.Count > 0;
		}

		protected void gridCustomFields_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			//not supported in the TRIAL version
			Response.Write("This feature is disabled in the trial/demo version");
			Response.End();
		}

		protected void gridCustomFields_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				// The delete LinkButton sits in the fifth column; the doubled backslash reaches
				// the browser as a JavaScript line break inside the dialog text.
				LinkButton deleteButton = (LinkButton)e.Item.Cells[4].Controls[0];
				deleteButton.Attributes.Add("onclick", "return confirm('Are you sure you want to delete this field?\\n(all the field values will be lost)');");
			}
		}

		protected void btnAddField_Click(object sender, System.EventArgs e)
		{
			//not supported in the TRIAL version
			Response.Write("This feature is disabled in the trial/demo version");
			Response.End();
		}

	}
}

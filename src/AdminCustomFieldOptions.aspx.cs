/*
 * Lists the options of one custom field, named by the FieldID query value, and adds new ones. The
 * grid is rebound on every load, postbacks included, and again after an add so the new option
 * appears at once.
 */
namespace ZendeBex
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Data.SqlClient;
	using ZendeBex.BusinessLayer;

	public class AdminCustomFieldOptions : CRMAdminPage
	{
		protected int _fieldId;

		#region User Interface Controls

		protected Label lblCustomFields, lblEdit, lblEditFieldOptions;
		protected DataGrid gridOptions;
		protected Label lblCreateNew;
		protected TextBox tbOptionValue;
		protected Button btnAddOption;

		#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// A missing or non-numeric FieldID makes int.Parse throw before anything is bound.
			_fieldId = int.Parse(Request.QueryString["FieldID"]);
			BindOptionsGrid();
		}

		private void BindOptionsGrid()
		{
			gridOptions.DataSource = CustomFields.GetFieldOptions(_fieldId);
			gridOptions.DataBind();
		}

		protected void gridOptions_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			//not supported in the TRIAL version
			Response.Write("This feature is disabled in the trial/demo version");
			Response.End();
		}

		protected void gridOptions_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			// Only data rows carry the delete link; header and footer rows are skipped.
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				// The delete LinkButton is the first control of the third column.
				LinkButton deleteButton = (LinkButton)e.Item.Cells[2].Controls[0];
				deleteButton.Attributes.Add("onclick", "return confirm('Are you sure you want to delete this option?');");
			}
		}

		protected void btnAddOption_Click(object sender, System.EventArgs e)
		{
			CustomFields.AddFieldOption(_fieldId, tbOptionValue.Text);
			tbOptionValue.Text = "";
			BindOptionsGrid();
		}
	}
}

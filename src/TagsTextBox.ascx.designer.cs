namespace ZendeBex
{
	public partial class TagsTextBox
	{
		protected global::System.Web.UI.WebControls.TextBox tbTags;
	}
}

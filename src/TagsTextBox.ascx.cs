/*
 * Adds jQuery UI autocomplete for comma-separated tags to a text box. Suggestions come from
 * ajaxtagsearchautocomplete.ashx for the last term only. Picking one replaces that term and
 * appends ", " ready for the next tag. Text reads and writes the box directly.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ZendeBex
{
	public partial class TagsTextBox : System.Web.UI.UserControl
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			// The split and extractLast helpers are registered under one fixed key, so several
			// instances on a page share a single copy.
			Page.RegisterClientScriptBlock("tagAutoComplete", @"<script type='text/javascript'>function split(val) { return val.split(/,\s*/); }
function extractLast(term) { return split(term).pop();}</script>");

			string js = @"
		$('#" + tbTags.ClientID + @"')
			.bind('keydown', function (event) {
				if (event.keyCode === $.ui.keyCode.TAB &&
						$(this).data('ui-autocomplete').menu.active) {
					event.preventDefault();
				}
			})
			.autocomplete({
				source: function (request, response) {
					$.getJSON('ajaxtagsearchautocomplete.ashx', {
						term: extractLast(request.term)
					}, response);
				},
				focus: function () {
					return false;
				},
				select: function (event, ui) {
					var terms = split(this.value);
					terms.pop();
					terms.push(ui.item.value);
					terms.push('');
					this.value = terms.join(', ');
					return false;
				}
			});";

			// The key includes ClientID so each instance registers its own startup script.
			ScriptManager.RegisterStartupScript(this, this.GetType(), this.ClientID + "script", js, true);
		}

		public string Text
		{
			get
			{
				return tbTags.Text;
			}
			set
			{
				tbTags.Text = value;
			}
		}
	}
}

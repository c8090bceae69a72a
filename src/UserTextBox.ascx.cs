/*
 * A user-picker text box. jQuery UI autocomplete against ajaxusersearchautocomplete.ashx fills the
 * visible name and a hidden field with the chosen user's id, then runs any OnSelectJavaScript.
 * UserID turns the current selection back into an id, and the UserID and UserName setters keep the
 * name and hidden id in step.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using ZendeBex.BusinessLayer;
using NorviNix;

namespace ZendeBex
{
    public partial class UserTextBox : System.Web.UI.UserControl
    {
        public Unit Width
        {
            get { return tbUserName.Width; }
            set { tbUserName.Width = value; }
        }

          public bool DisplayNone
          {
            set
            {
                // False writes an empty display value rather than removing the style entry.
                if(value) tbUserName.Style.Add("display", "none");
                else tbUserName.Style.Add("display", "");
            } 
          }

        public string TextBoxClientID
        {
            get { return tbUserName.ClientID; }
        }

        public int? UserID
        {
            get
            {
                if (!String.IsNullOrEmpty(tbUserName.Text))
                {
                   //the hidden id counts only while the box still shows that user's name
                   if(!String.IsNullOrEmpty(hiddenUserId.Value) && User.GetUserNameById(int.Parse(hiddenUserId.Value)) == tbUserName.Text) return int.Parse(hiddenUserId.Value);

                   // Otherwise the typed name is looked up within the current instance; an empty
                   // box gives null.
                   return User.GetUserIDByUsername(tbUserName.Text, Instance.CurrentInstanceID);
                }
                return null;
            }
            set
            {
                // Requires a non-null value, because value.Value is read to look up the name.
                hiddenUserId.Value = value.ToString();
                tbUserName.Text = User.GetUserNameById(value.Value);
            }
        }

        public string OnSelectJavaScript { get; set; }

        public string UserName
        {
            get { return tbUserName.Text; }
            set
            {
                tbUserName.Text = value;
                int id = User.GetUserIDByUsername(value, Instance.CurrentInstanceID);
                // An id of 0 means no user has that name, so the hidden id is cleared and UserID
                // falls back to a lookup by name.
                if (id != 0)
                {
                    hiddenUserId.Value = id.ToString();
                }
                else
                    hiddenUserId.Value = "";
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // OnSelectJavaScript is inserted as-is at the end of the select handler, after both
            // fields are set. It is read here, so it must be assigned before Page_Load.
            string js = "$('#" + tbUserName.ClientID + @"')
				.autocomplete({
					source: 'ajaxusersearchautocomplete.ashx',
					minLength: 1,
					select: function (event, ui) {
						$('#" + tbUserName.ClientID + @"').val(ui.item.value);
						$('#" + hiddenUserId.ClientID + @"').val(ui.item.userid);
						" + OnSelectJavaScript + @"
					}
				});";

            // Keyed by ClientID so several instances on one page each register their own script.
            ScriptManager.RegisterStartupScript(this, this.GetType(), this.ClientID + "script", js, true);
        }
    }
}

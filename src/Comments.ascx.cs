/*
 * Lists the comments of one company, contact or project and adds new ones, optionally with an
 * uploaded file, Google Docs picks and a follow-up task. Entity identity, read-only flags and
 * DataSourceTable come from the CRMGridControl base. GetComments loads rows into DataSourceTable
 * and calls DataBind, whose repeater binding runs rptComments_ItemDataBound; that handler uses
 * RunningDate to show a day header only when the day changes. Subscriber controls are refreshed
 * through GetSubscribers after each subscription change.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;


using NorviNix;

using ZendeBex.BusinessLayer;

namespace ZendeBex
{
	public partial class Comments : CRMGridControl
	{
		/// <summary>
		/// Raised after an edit or delete; those handlers don't reload the list themselves, so it
		/// refreshes only if a subscriber does.
		/// </summary>
		public delegate void RebindRequiredHandler(object sender);
		public event RebindRequiredHandler RebindRequired;

		public override void DataBind()
		{
			// Resetting before binding makes the first row always differ and so always get a day
			// header; the reset after keeps a later bind from starting mid-sequence.
			RunningDate = DateTime.MinValue;

			rptComments.DataSource = this.DataSourceTable;
			rptComments.DataBind();

			RunningDate = DateTime.MinValue;
			updatePanelCommentsList.Update();

			base.DataBind();
		}

		public bool ShowSendToConpamyContactCheckbox
		{
			get
			{
				return this.cbSendToEntity.Visible;
			}
			set
			{
				this.cbSendToEntity.Visible = value;
			}
		}

		public string SendToConpamyContactCheckboxText
		{
			get
			{
				return this.cbSendToEntity.Text;
			}
			set
			{
				this.cbSendToEntity.Text = value;
			}
		}

		private CommentType NewCommentType
		{
			get
			{
				// The dropdown values must be the integer values of CommentType, or int.Parse
				// throws.
				return (CommentType)(int.Parse(this.ddlType.SelectedValue));
			}
			set
			{
				this.ddlType.SelectedValue = ((int)value).ToString();
			}
		}

		private DateTime NewCommentDate
		{
			get
			{
				// The textbox holds a date with no time, filled as yyyy-MM-dd; text that doesn't
				// parse makes this throw.
				var date = DateTime.Parse(tbDate.Text);
				var now = VariousUtils.GetCurrTime();

				//if the user chose today as the comment date, the current time is used
				if (now.Date == date.Date)
				{
					// Picking today keeps the current time of day; any other day yields midnight
					// of that day.
					return now;
				}
				else
				{
					return date;
				}
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			divAdd.Visible = !this.ReadOnly;
			cbSubscribe.Visible = !this.ReadOnly;
			lnkAddSubscriber.Visible = !this.ReadOnly;
			divContactsCompanies.Visible = this.ShowAttachToContactOrCompany;
			divProject.Visible = this.ShowAttachToProject;

			// Defaults and the user list are set only on first load, so postbacks keep what the
			// user entered.
			if (!IsPostBack)
			{
				tbDate.Text = VariousUtils.GetCurrTime().ToString("yyyy-MM-dd");
				tbDueDate.Text = VariousUtils.GetCurrTime().ToString("yyyy-MM-dd");
				User.FillUsersDropDown(ddlUsers);

				GetSubscribers();
			}

			//file upload is disabled in demo
			file1.Enabled = false;
			// Runs on every request, after the postback check, so upload stays off on postbacks
			// too.
			spanDemo.InnerText = "(disabled in demo)";
		}

		protected void Page_Init(object sender, EventArgs e)
		{
			// Only the cookie's presence counts, not its value; on postbacks the posted checkbox
			// state applies instead.
			if (!IsPostBack && Request.Cookies["hideSystemComments"] != null)
			{
				cbHideSystem.Checked = true;
			}
		}

		protected void btnAddCommentNoAttach_Click(object sender, EventArgs e)
		{
			AddComment();
		}

		protected void btnAddCommentWithAttach_Click(object sender, EventArgs e)
		{
			AddComment();
		}

		protected void btnAddSubscriber_Click(object sender, EventArgs e)
		{
			// Adds only when the user box resolved to an id; EntityId must have a value or .Value
			// throws.
			if (tbUserAdd.UserID.HasValue)
			{
				Subscribers.AddSubscriber(EntityId.Value, EntityType, tbUserAdd.UserID.Value);
				GetSubscribers();
			}
		}

		private void AddComment()
		{
			var text = tbNewComment.Text.Trim();

			// A save needs text or an uploaded file; Google Docs picks alone are not saved. Either
			// way the list is reloaded and the form reset below.
			if (text != "" || file1.PostedFile != null && file1.PostedFile.FileName != "")
			{
				var projectId = this.ProjectToAttachTo;

				var attachList = new List<FileAttachment>();
				if (file1.PostedFile != null && file1.PostedFile.FileName != "")
				{
					attachList.Add(new FileAttachment(file1.PostedFile));
				}
				attachList.AddRange(gdPicker.GetGoogleDocs());

				// Project comments take the company and contact to attach to instead of a project
				// and get no NewCommentDate; other entity types save nothing.
				switch (this.EntityType)
				{
					case EntityType.Company:
						BusinessLayer.Comments.AddCommentToCompany(EntityId.Value, projectId, User.CurrentUserID, text,
													 NewCommentType, cbSendToEntity.Checked, NewCommentDate, attachList, tbSubject.Text);
						break;
					case EntityType.Contact:
						BusinessLayer.Comments.AddCommentToContact(EntityId.Value, projectId, User.CurrentUserID, text,
													 NewCommentType, cbSendToEntity.Checked, NewCommentDate, attachList, tbSubject.Text);
						break;
					case EntityType.Project:
						BusinessLayer.Comments.AddCommentToProject(EntityId.Value, CompanyToAttachTo, ContactToAttachTo, User.CurrentUserID, text,
													 NewCommentType, cbSendToEntity.Checked, (attachList), tbSubject.Text);
						break;
				}

				tbNewComment.Text = "";
				cbSendToEntity.Checked = false;

				//Set Task
				if (cbSetTask.Checked)
				{
					int? ContID = null;
					int? CompID = null;
					int? ProjID = null;
					int? UserToAssign = null;

					// The task is linked to the commented entity, then overridden by any chosen
					// attachments: a contact comment with a project chosen links that contact and
					// that project.
					switch (EntityType)
					{
						case EntityType.Company:
							CompID = EntityId;
							break;
						case EntityType.Contact:
							ContID = EntityId;
							break;
						case EntityType.Project:
							ProjID = EntityId;
							break;
					}

					if (projectId != null)
					{
						ProjID = projectId;
					}
					// An empty selection leaves the task unassigned.
					if (!string.IsNullOrEmpty(ddlUsers.SelectedItem.Value))
					{
						UserToAssign = Convert.ToInt32(ddlUsers.SelectedItem.Value);
					}
					//Setting Contact/Company Attached to Task
					if (CompanyToAttachTo != null)
					{
						CompID = CompanyToAttachTo;
					}
					if (ContactToAttachTo != null)
					{
						ContID = ContactToAttachTo;
					}

					// The task reuses the comment text.
					BusinessLayer.Tasks.AddTask(ContID, CompID, ProjID, User.CurrentUserID, text, Convert.ToDateTime(tbDueDate.Text), cbSendReminder.Checked, UserToAssign); 
				}
			}

			// Runs whether or not anything was saved, so the list always shows current data.
			GetComments();
			updatePanelCommentsList.Update();

			cbSetTask.Checked = false;
			tbDate.Text = VariousUtils.GetCurrTime().ToString("yyyy-MM-dd");
			tbDueDate.Text = VariousUtils.GetCurrTime().ToString("yyyy-MM-dd");
		}

		public int GetComments(int numberOfCommentsToShow = 0, int? assignedToUserId = null)
		{
			DataSourceTable = BusinessLayer.Comments.GetComments(this.EntityId, this.EntityType, numberOfCommentsToShow, assignedToUserId, cbHideSystem.Checked);
			DataBind();

			// The count is read after binding, from the same table the repeater just showed.
			return DataSourceTable.Rows.Count;
		}

		public void GetSubscribers()
		{
			if (this.EntityId.HasValue)
			{
				rptSubscribers.DataSource = Subscribers.GetSubscriberUsersDataTable(EntityId.Value, EntityType);
				rptSubscribers.DataBind();

				cbSubscribe.Checked = Subscribers.IsUserSubscriber(EntityId.Value, EntityType, User.CurrentUserID);
			}
		}

		protected void btnEdit_Click(object sender, EventArgs e)
		{
			// A blank hidden field means no comment was picked for editing, so nothing is saved.
			if (string.IsNullOrEmpty(fldEditedCommentId.Value.Trim())) return;

			BusinessLayer.Comments.UpdateComment(int.Parse(fldEditedCommentId.Value), tbEditedCommentText.Text);
			if (RebindRequired != null) RebindRequired(this);
			updatePanelCommentsList.Update();
		}

		protected void btnDelete_Click(object sender, EventArgs e)
		{
			BusinessLayer.Comments.DeleteComment(int.Parse(fldEditedCommentId.Value));
			if (RebindRequired != null) RebindRequired(this);
			updatePanelCommentsList.Update();
		}

		public string GetCssClassName(object username, object commentType)
		{
			// Rows with no username and System-type comments are both shown grey.
			if (username.ToString() == "") return "grey";
			return Convert.ToInt32(commentType) == (int)CommentType.System ? "grey" : "";
		}

		public string GetAttachmentLink(object fileId, object fileName, object googleDriveUrl)
		{
			return Attachments.GetAttachmentLink(fileId, fileName, googleDriveUrl);
		}

		public string GetEntryType(object type)
		{
			// The value must be a boxed CommentType or int, or the unboxing cast throws.
			return ((CommentType)type).ToString();
		}

		protected void rptComments_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			//date
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				// Only the day part is compared, so comments at 09:00 and 17:00 on one day share a
				// single header.
				var date = (DateTime)((DataRowView)e.Item.DataItem)["CommentDate"];
				date = date.Date;

				if (RunningDate != date)
				{
					var trDay = e.Item.FindControl("trDay") as HtmlControl;
					RunningDate = date;
					trDay.Visible = true;

					// The header shows midnight of its day, so today's header stays normal and
					// only later days turn grey.
					if (date > VariousUtils.GetCurrTime())
					{
						trDay.Attributes["class"] = "grey";
					}
				}
			}
		}

		protected void Page_PreRender(object sender, EventArgs e)
		{
			divHelp.Visible = !ReadOnly;
		}

		protected void cbSubscribe_CheckedChanged(object sender, EventArgs e)
		{
			if (cbSubscribe.Checked)
			{
				// The stored state is reloaded afterwards so the checkbox and list match the
				// database.
				Subscribers.AddSubscriber(EntityId.Value, EntityType, User.CurrentUserID);
			}
			else
			{
				Subscribers.DeleteSubscriber(EntityId.Value, EntityType, User.CurrentUserID);
			}
			GetSubscribers();
		}

		protected void cbHideSystem_CheckedChanged(object sender, EventArgs e)
		{
			// The posted checkbox state is passed to the comment query, which decides whether
			// system comments are included.
			GetSubscribers();
			GetComments();
			updatePanelCommentsList.Update();
		}
	}
}

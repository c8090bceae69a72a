/*
 * Exercise a company's notes, subscribers and files tab through the signed-in browser, each
 * against a company inserted for that test. Delete clears the rows that refer to the company
 * before the company itself, and each test calls it in finally.
 */
using System;
using Xunit;

namespace ZendeBex.Tests
{
	public class NotesTests
	{
		/// <summary>
		/// The company's note attachments and subscriptions go first, since they refer to rows that
		/// belong to the company.
		/// </summary>
		static void Delete(int companyId)
		{
			Db.Exec("DELETE FROM crmFileAttachments WHERE CommentID IN (SELECT CommentID FROM crmComments WHERE CompanyID=@id)", ("id", companyId));
			Db.Exec("DELETE FROM crmCompanySubscribers WHERE CompanyID=@id", ("id", companyId));
			Crm.DeleteCompany(companyId);
		}

		[Fact]
		public void A_note_is_added_edited_and_deleted_on_a_company()
		{
			int companyId = Crm.InsertCompany(Browser.Unique("Noted"));
			string text = Browser.Unique("Called them");
			try
			{
				var b = Browser.SignIn();
				var p = b.Get("CompanyView.aspx?CompanyID=" + companyId);
				// The note is posted as BBCode with type 3; the page must render it in bold and
				// show the type as Phonecall.
				p = b.Submit(p, p.Name("btnAddCommentNoAttach"), (p.Name("tbNewComment"), "[b]" + text + "[/b]"), (p.Name("ddlType"), "3"));
				Assert.Contains("<b>" + text + "</b>", p.Html);
				Assert.Contains("Phonecall", p.Html);
				// The stored body keeps the BBCode as typed, which is how the note's id is found.
				int commentId = Convert.ToInt32(Db.Scalar("SELECT CommentID FROM crmComments WHERE CompanyID=@c AND Body=@b AND CommentType=3", ("c", companyId), ("b", "[b]" + text + "[/b]")));

				// Editing and deleting both name the note through a hidden id field plus the edit
				// text box.
				p = b.Submit(p, p.Name("btnEdit"), (p.Name("fldEditedCommentId"), commentId.ToString()), (p.Name("tbEditedCommentText"), text + " again"));
				Assert.Contains(text + " again", p.Html);
				Assert.Equal(text + " again", Db.Scalar("SELECT Body FROM crmComments WHERE CommentID=@id", ("id", commentId)));

				p = b.Submit(p, p.Name("btnDelete"), (p.Name("fldEditedCommentId"), commentId.ToString()), (p.Name("tbEditedCommentText"), ""));
				Assert.DoesNotContain(text, p.Html);
				Assert.Null(Db.Scalar("SELECT CommentID FROM crmComments WHERE CommentID=@id", ("id", commentId)));
			}
			finally
			{
				Delete(companyId);
			}
		}

		[Fact]
		public void A_user_subscribes_and_adds_another_subscriber()
		{
			int companyId = Crm.InsertCompany(Browser.Unique("Followed"));
			string other = "sub" + DateTime.Now.ToString("HHmmssfff");
			Db.Exec("INSERT INTO crmUsers (InstanceID, UserName) VALUES (0, @n)", ("n", other));
			try
			{
				var b = Browser.SignIn();
				var p = b.Get("CompanyView.aspx?CompanyID=" + companyId);
				string box = "ctl00$ContentPlaceHolder1$Comments1$cbSubscribe";
				// Checking the subscribe box posts back, which must subscribe the signed-in admin.
				p = b.PostBack(p, box, "", (box, "on"));
				Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM crmCompanySubscribers WHERE CompanyID=@c AND UserID=@u", ("c", companyId), ("u", Crm.AdminId)));

				// the id of a user picked earlier does not outweigh the name typed since
				p = b.Submit(p, p.Name("btnAddSubscriber"), (p.Name("tbUserName"), other), (p.Name("hiddenUserId"), Crm.AdminId.ToString()));
				Assert.Contains(">" + other + "</a>", p.Html);
				// Two rows: the admin from the checkbox and the user added by name.
				Assert.Equal(2L, Db.Scalar("SELECT COUNT(*) FROM crmCompanySubscribers WHERE CompanyID=@c", ("c", companyId)));
			}
			finally
			{
				Delete(companyId);
				Db.Exec("DELETE FROM crmUsers WHERE UserName=@n", ("n", other));
			}
		}

		[Fact]
		public void The_files_tab_adds_a_drive_file_and_deletes_it()
		{
			int companyId = Crm.InsertCompany(Browser.Unique("Filed"));
			string url = "https://drive.example/d/" + companyId;
			try
			{
				var b = Browser.SignIn();
				var p = b.Get("CompanyView.aspx?CompanyID=" + companyId + "&Files=1");
				// The file is added by posting its link and name; a .pdf name must get the pdf
				// icon in the list.
				p = b.Submit(p, p.Name("btnAdd"), ("gdFile", url), ("gdFileName", "plan.pdf"));
				Assert.Contains("href=\"" + url + "\"><img src=\"images/icon_pdf.png\"/> plan.pdf</a>", p.Html);
				object fileId = Db.Scalar("SELECT FileID FROM crmFileAttachments WHERE GoogleDriveUrl=@u AND FileName='plan.pdf'", ("u", url));
				Assert.NotNull(fileId);

				// Deletion goes through the JSON web method by file id, after which the files tab
				// must no longer list the file.
				b.Raw("POST", "AjaxWebService.asmx/DeleteFile", "{\"fileId\":" + fileId + "}", "application/json; charset=utf-8");
				Assert.DoesNotContain("plan.pdf", b.Get("CompanyView.aspx?CompanyID=" + companyId + "&Files=1").Html);
			}
			finally
			{
				Delete(companyId);
			}
		}
	}
}

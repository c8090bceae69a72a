/*
 * Stores and presents file attachments that belong to CRM comments. FileAttachment holds a file
 * name plus either uploaded bytes or a Google Drive URL, and can be built straight from a posted
 * upload. AddAttachmentToComment checks that object and inserts one crmFileAttachments row.
 * DeleteFile removes an attachment together with its parent comment. GetFiles lists attachments
 * joined to the contact, company and project of their comments, and GetAttachmentLink turns one
 * listed row into an HTML link with a type icon.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using NorviNix;
using System.Web;

namespace ZendeBex.BusinessLayer
{
	public class FileAttachment
	{
		public string FileName { get; set; }
		public byte[] FileData { get; set; }
		public string GoogleDriveUrl { get; set; }

		public FileAttachment()
		{
		}

		public FileAttachment(string fileName, byte[] fileData)
		{
			this.FileName = fileName;
			this.FileData = fileData;
		}

		/// <summary>
		/// When postedFile is null or has a blank name, FileName and FileData stay null, so
		/// AddAttachmentToComment later ignores the object.
		/// </summary>
		public FileAttachment(HttpPostedFile postedFile)
		{
			if (null != postedFile && postedFile.FileName.Trim() != String.Empty)
			{
				// Keeps only the text after the last backslash, so a browser-sent full path such
				// as "C:\docs\a.pdf" becomes "a.pdf"; a name without a backslash is kept whole.
				this.FileName = postedFile.FileName.Substring(postedFile.FileName.LastIndexOf("\\") + 1);
				int FileLen = postedFile.ContentLength;
				this.FileData = new byte[FileLen];
				postedFile.InputStream.Read(this.FileData, 0, FileLen);
			}
		}
	}

	public static class Attachments
	{
		/// <summary>
		/// Returns without inserting or reporting anything when the name is blank, when there are
		/// neither bytes nor a URL, or when the bytes are too large.
		/// </summary>
		public static void AddAttachmentToComment(int commentId, FileAttachment attachment, int? instanceId)
		{
			if (string.IsNullOrWhiteSpace(attachment.FileName)) return;
			if (attachment.FileData == null && attachment.GoogleDriveUrl == null) return;

			// The size limit is MaxAttachSize times 1024 bytes, so a setting of 500 allows 512000
			// bytes. The check is skipped when instanceId is null or only a URL is given.
			if (attachment.FileData != null && instanceId != null && attachment.FileData.Length > Settings.GetParticularInstanceSettingsObject(instanceId.Value).MaxAttachSize * 1024)
				return;

			using (var cn = new SqlConnection(DBUtils._connStr))
			{
				var cmd = new SqlCommand { Connection = cn };
				cn.Open();

				cmd.CommandText = @"INSERT INTO crmFileAttachments (CommentID, FileName, FileData, GoogleDriveUrl)
					VALUES (@CommentID, @FileName, @FileData, @GoogleDriveUrl)";
				cmd.Parameters.AddWithValue("@CommentID", commentId);
				cmd.Parameters.AddWithValue("@FileName", attachment.FileName);
				// Null bytes are sent as a typed Image DBNull so a URL-only attachment still
				// inserts with an empty FileData column.
				if (attachment.FileData == null)
					cmd.Parameters.Add(new SqlParameter("@FileData", SqlDbType.Image) { Value = DBNull.Value });
				else
					cmd.Parameters.AddWithValue("@FileData", attachment.FileData);
				cmd.Parameters.AddWithValue("@GoogleDriveUrl", attachment.GoogleDriveUrl ?? (object)DBNull.Value);
				cmd.ExecuteNonQuery();

				cn.Close();
			}
		}

		/// <summary>
		/// Reads the owning CommentID first, because the row holding it is gone after the delete.
		/// It then deletes that comment as well, so removing a file also removes its comment. All
		/// three statements share one command and its parameters.
		/// </summary>
		public static void DeleteFile(int fileId)
		{
			var cmd = DBUtils.GetNewCommandObject(null);
			cmd.Connection.Open();

			cmd.Parameters.AddWithValue("@FileID", fileId);
			cmd.CommandText = "SELECT CommentID FROM crmFileAttachments WHERE FileID=@FileID";
			var commentId = cmd.ExecuteScalar() as int?;

			cmd.CommandText = "DELETE FROM crmFileAttachments WHERE FileID=@FileID";
			cmd.ExecuteNonQuery();

			if (commentId.HasValue)
			{
				cmd.Parameters.AddWithValue("@CommentID", commentId.Value);
				cmd.CommandText = "DELETE FROM crmComments WHERE CommentID=@CommentID";
				cmd.ExecuteNonQuery();
			}
			cmd.Connection.Close();
		}

		/// <summary>
		/// Returns "" when fileId converts to an empty string. Otherwise a non-empty googleDocsUrl
		/// string takes precedence over the GetAttachment.ashx handler link, and the URL, id and
		/// name are HTML-encoded.
		/// </summary>
		public static string GetAttachmentLink(object fileId, object fileName, object googleDocsUrl)
		{
			if (fileId.ToString() == "") return "";
			var fileNameText = fileName.ToString();
			// Takes the text after the last dot, lowercased: "Report.PDF" gives "pdf" and the PDF
			// icon. A name with no dot, like "README", yields "readme" and the default icon.
			var fileExt = fileNameText.Substring(fileNameText.LastIndexOf(".") + 1).ToLower();
			var fileIcon = "";

			switch (fileExt)
			{
				case "jpg":
				case "jpeg":
				case "gif":
				case "bmp":
				case "png":
					{ fileIcon = "icon_img.png"; break; }
				case "xls":
				case "xlsx":
				case "csv":
					{ fileIcon = "icon_excel.png"; break; }
				case "pdf":
					{ fileIcon = "icon_pdf.png"; break; }
				case "doc":
				case "docx":
				case "rtf":
					{ fileIcon = "icon_word.png"; break; }
				default:
					{ fileIcon = "icon_na.png"; break; }
			}

			if (!string.IsNullOrEmpty(googleDocsUrl as string))
				return string.Format("<a target='_blank' href=\"{0}\"><img src=\"images/{1}\"/> {2}</a>", HttpUtility.HtmlAttributeEncode((string)googleDocsUrl), fileIcon, HttpUtility.HtmlEncode(fileNameText));
			else
				return string.Format("<a target='_blank' href=\"GetAttachment.ashx?FileID={0}\"><img src=\"images/{1}\"/> {2}</a>", HttpUtility.HtmlAttributeEncode(fileId.ToString()), fileIcon, HttpUtility.HtmlEncode(fileNameText));
		}

		/// <summary>
		/// Runs a query that returns attachments ordered by file name. A null entityId returns
		/// every attachment, and so does an entityType other than Company, Contact or Project.
		/// </summary>
		public static DataTable GetFiles(int? entityId, EntityType entityType)
		{
			var cn = new SqlConnection(DBUtils._connStr);
			var cmd = new SqlCommand { Connection = cn };
			cn.Open();

			cmd.CommandText = @"SELECT crmFileAttachments.FileID, crmFileAttachments.FileName, crmFileAttachments.GoogleDriveUrl,
				crmCompanies.CompanyID, crmContacts.ContactID, crmContacts.FirstName, crmContacts.LastName, crmCompanies.Name as CompanyName,
				crmProjects.ProjectID, crmProjects.Name as ProjectName
				FROM crmFileAttachments
				INNER JOIN crmComments ON crmComments.CommentID=crmFileAttachments.CommentID
				LEFT OUTER JOIN crmContacts ON crmContacts.ContactID = crmComments.ContactID
				LEFT OUTER JOIN crmCompanies ON crmCompanies.CompanyID = crmComments.CompanyID
				LEFT OUTER JOIN crmProjects ON crmProjects.ProjectID = crmComments.ProjectID
				WHERE 1=1 ";

			var filterString = "";
			if (entityId.HasValue)
			{
				if (entityType == EntityType.Company)
					filterString = " AND (crmComments.CompanyID={0} OR crmComments.ContactID IN (SELECT ContactID FROM crmContacts WHERE CompanyID={0})) ";
				if (entityType == EntityType.Contact)
					filterString = " AND crmComments.ContactID={0} ";
				if (entityType == EntityType.Project)
					filterString = " AND crmComments.ProjectID={0} ";
				cmd.Parameters.AddWithValue("@EntityID", entityId.Value);
			}
			// Replaces the {0} placeholder with the parameter name, so the id reaches SQL only as
			// @EntityID; an empty filter stays empty.
			filterString = string.Format(filterString, "@EntityID");

			cmd.CommandText += filterString + " ORDER BY crmFileAttachments.FileName";

			var rdr = cmd.ExecuteReader();
			var res = new DataTable();
			res.Load(rdr);
			rdr.Close();

			cn.Close();
			return res;
		}
	}
}

/*
 * User control that lists attachments and collects new ones. DataBind fills the repeater from
 * DataSourceTable, which the host page sets before calling it. On Add, the control gathers the
 * posted upload and any files picked from Google Drive into one list and raises NewFileAdded. The
 * host page stores that list and rebinds.
 */
namespace ZendeBex
{
	using System;
	using ZendeBex.BusinessLayer;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	public class Files: CRMGridControl
	{
		protected ScriptManagerProxy ScriptManagerProxy1;
		protected FileUpload file1;
		protected GoogleDocsPicker gdPicker;
		protected Button btnAdd;
		protected Repeater rptFiles;

		#region Properties

		public System.Web.HttpPostedFile NewFile { get { return file1.PostedFile; } }

		/// <summary>
		/// returns files chosen from GoogleDrive
		/// </summary>
		public List<FileAttachment> GoogleFiles
		{
			get
			{
				return gdPicker.GetGoogleDocs();
			}
		}

		#endregion

		#region Overrides

		public override void DataBind()
		{
			rptFiles.DataSource = DataSourceTable;
			rptFiles.DataBind();

			// The repeater is bound before the base binding runs.
			base.DataBind();
		}

		#endregion

		#region Events

		public delegate void NewFileAddedHandler(Object sender, List<FileAttachment> attachments);
		public event NewFileAddedHandler NewFileAdded;
		#endregion

		protected void Page_Load(Object sender, EventArgs e)
		{
			file1.Enabled = false;
		}

		public String GetAttachmentLink(Object fileId, Object fileName, Object googleDriveUrl)
		{
		    return Attachments.GetAttachmentLink(fileId, fileName, googleDriveUrl);
		}

		protected void btnAdd_Click(Object sender, EventArgs e)
		{
			// Without a subscriber the click does nothing and the chosen files are dropped.
			if (NewFileAdded != null)
			{
				List<FileAttachment> attachments = new List<FileAttachment>();

				// An empty FileName means no file was chosen, so no upload attachment is added.
				if (file1.PostedFile != null && file1.PostedFile.FileName != "")
					attachments.Add(new FileAttachment(file1.PostedFile));

				//from Google Docs
				attachments.AddRange(gdPicker.GetGoogleDocs());

				//add files to DB and show in grid
				NewFileAdded(this, attachments);
			}
		}
	}
}

/*
 * Script-callable web service whose methods pass task and attachment calls straight to the
 * business layer. Three methods enable session state; getTaskComments does not.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using ZendeBex.BusinessLayer;
using NorviNix;

namespace ZendeBex
{
	[WebService(Namespace = "http://www.crm-vendor.example/crm")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[ToolboxItem(false)]
	[ScriptService]
	public class AjaxWebService : WebService
	{
		[WebMethod(EnableSession=true)]
		public void CompleteTask(int taskId, bool isCompleted)
		{
			ZendeBex.BusinessLayer.Tasks.CompleteTask(taskId, isCompleted);
		}

		[WebMethod(EnableSession=true)]
		public void DeleteFile(int fileId)
		{
			ZendeBex.BusinessLayer.Attachments.DeleteFile(fileId);
		}

		/// <summary>
		/// The returned list is serialized for the script caller; this method runs without session
		/// state.
		/// </summary>
		[WebMethod]
        public List<TaskComment> getTaskComments(int taskId)
        {
			return ZendeBex.BusinessLayer.Tasks.GetCommentsForTask(taskId);
        }
		
		[WebMethod(EnableSession=true)]
		public void AddTaskComment(int taskId, string body)
		{
			// The commenter ID comes from User.CurrentUserID rather than from a parameter supplied
			// by the caller.
			ZendeBex.BusinessLayer.Tasks.AddCommentToTask(taskId, ZendeBex.BusinessLayer.User.CurrentUserID, body);
		}

	}
}

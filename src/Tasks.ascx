<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="Tasks.ascx.cs" Inherits="ZendeBex.Tasks" %>
<asp:ScriptManagerProxy ID="ScriptManagerProxy1" runat="server">
	<Services>
		<asp:ServiceReference Path="~/AjaxWebService.asmx" />
	</Services>
</asp:ScriptManagerProxy>
<div id="divAdd" runat="server" class="addform">
	<asp:UpdatePanel ID="updatePanel1" runat="server">
		<ContentTemplate>
			new task: <asp:TextBox ID="tbNewTask" runat="server" Columns="50" />
			due <asp:TextBox ID="tbDueDate" runat="server" CssClass="datepick" Columns="10" />
			<asp:CheckBox ID="cbSendReminder" runat="server" Text="send reminder" />
			<span id="spanProject" runat="server">project: <asp:DropDownList ID="ddlProjects" runat="server" EnableViewState="false" /></span>
			<span id="divContactsCompanies" runat="server">regarding: <input type="text" class="attachto" />
				<input type="hidden" name="inputAttachToCompany" />
				<input type="hidden" name="inputAttachToContact" /></span>
			assign to <asp:DropDownList ID="ddlUsers" runat="server" />
			<asp:Button ID="btnAddTask" runat="server" Text="Add task" OnClick="btnAddTask_Click" />
		</ContentTemplate>
	</asp:UpdatePanel>
</div>
<div id="divHelp" runat="server" class="grey">Tick a task to close it. "iCal" adds it to your calendar.</div>
<asp:UpdatePanel ID="updatePanel2" runat="server">
	<ContentTemplate>
		<table class="tasks">
			<asp:Repeater ID="rptTasks" runat="server" OnItemDataBound="rptTasks_ItemDataBound">
				<ItemTemplate>
					<tr id="trDay" runat="server" visible="false">
						<td colspan="2"><b><%# Eval("DueDate") is DBNull ? "no due date" : GetDateDayName(Eval("DueDate")) %></b></td>
					</tr>
					<tr id="task<%# Eval("TaskID") %>" data-text="<%# HttpUtility.HtmlAttributeEncode(Eval("TaskText").ToString()) %>"
						data-date="<%# Eval("DueDate", "{0:yyyy-MM-dd}") %>" data-user="<%# Eval("AssignedToUserID") %>">
						<td><input type="checkbox" onclick="CompleteTask(<%# Eval("TaskID") %>, this);" <%# Convert.ToBoolean(Eval("IsCompleted")) ? "checked=\"checked\"" : "" %> /></td>
						<td>
							<span class="<%# GetCssClassName(Eval("IsCompleted")) %>"><%# HttpUtility.HtmlEncode(Eval("TaskText").ToString()) %></span>
							<span class="grey">
								<%# Eval("AssignedToUserID") is DBNull ? "" : "assigned to " + HttpUtility.HtmlEncode(ZendeBex.BusinessLayer.User.GetUserFullName(Eval("AssignedToUserName"), Eval("AssignedToFirstName"), Eval("AssignedToLastName"))) %>
								<%# GetCompanyOrContactOrProjectLink(Container.DataItem) %>
							</span>
							<a href="GetICalendarTask.ashx?TaskID=<%# Eval("TaskID") %>">iCal</a>
							<a href="javascript:void(0)" onclick="EditTask(<%# Eval("TaskID") %>);">edit</a>
							<a href="javascript:void(0)" onclick="ShowTaskComments(<%# Eval("TaskID") %>);">comments</a>
							<div id="taskComments<%# Eval("TaskID") %>" class="taskcomments" style="display:none"></div>
						</td>
					</tr>
				</ItemTemplate>
			</asp:Repeater>
		</table>
		<asp:Button ID="btnShowClosed" runat="server" Text="show closed tasks" OnClick="btnShowClosed_Click" />
		<asp:Button ID="btnHideClosed" runat="server" Text="hide closed tasks" OnClick="btnHideClosed_Click" Visible="false" />
	</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdatePanel ID="UpdatePanel3" runat="server">
	<ContentTemplate>
		<div id="divEditTask" class="editbox" style="display:none">
			<asp:TextBox ID="tbEditedTaskText" runat="server" Columns="50" />
			due <asp:TextBox ID="tbEditedTaskDate" runat="server" CssClass="datepick" Columns="10" />
			assign to <asp:DropDownList ID="ddlUsersEditTask" runat="server" />
			<asp:HiddenField ID="fldEditedTaskId" runat="server" />
			<asp:Button ID="btnEdit" runat="server" Text="Save" OnClick="btnEdit_Click" />
			<asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" OnClientClick="return confirm('Delete this task?');" />
			<a href="javascript:void(0)" onclick="$('#divEditTask').hide();">cancel</a>
		</div>
	</ContentTemplate>
</asp:UpdatePanel>
<script type="text/javascript">
	function CompleteTask(id, cb) {
		ZendeBex.AjaxWebService.CompleteTask(id, cb.checked, function () {
			$("#task" + id + " span:first").toggleClass("grey linethrough", cb.checked);
		});
	}

	function EditTask(id) {
		var row = $("#task" + id);
		$("#<%= fldEditedTaskId.ClientID %>").val(id);
		$("#<%= tbEditedTaskText.ClientID %>").val(row.attr("data-text"));
		$("#<%= tbEditedTaskDate.ClientID %>").val(row.attr("data-date"));
		$("#<%= ddlUsersEditTask.ClientID %>").val(row.attr("data-user"));
		$("#divEditTask").show();
	}

	function ShowTaskComments(id) {
		ZendeBex.AjaxWebService.getTaskComments(id, function (comments) {
			var box = $("#taskComments" + id).empty().show();
			$.each(comments, function (i, c) {
				$("<div/>").text((c.Username || "") + ", " + c.Date.toLocaleString() + ": " + c.Body).appendTo(box);
			});
			var input = $("<input type='text' size='40'/>").appendTo(box);
			$("<input type='button' value='add comment'/>").appendTo(box).click(function () {
				if (input.val() == "") return;
				ZendeBex.AjaxWebService.AddTaskComment(id, input.val(), function () { ShowTaskComments(id); });
			});
		});
	}
</script>

<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="Comments.ascx.cs" Inherits="ZendeBex.Comments" %>
<%@ Import Namespace="NorviNix" %>
<%@ Register Src="~/UserTextBox.ascx" TagName="UserTextBox" TagPrefix="crm" %>
<%@ Register Src="~/GoogleDocsPicker.ascx" TagName="GoogleDocsPicker" TagPrefix="crm" %>
<asp:UpdatePanel ID="updatePanel4" runat="server">
	<ContentTemplate>
		<div class="subscribers">
			<asp:CheckBox ID="cbHideSystem" runat="server" AutoPostBack="true" OnCheckedChanged="cbHideSystem_CheckedChanged" Text="hide system notes" onclick="ToggleCookie('hideSystemComments', this);" />
			<asp:CheckBox ID="cbSubscribe" runat="server" AutoPostBack="true" OnCheckedChanged="cbSubscribe_CheckedChanged" Text="subscribe to updates" />
			<asp:Repeater ID="rptSubscribers" runat="server">
				<HeaderTemplate>| subscribers: </HeaderTemplate>
				<ItemTemplate><a href="ViewUser.aspx?UserID=<%# Eval("UserID") %>" title="<%# HttpUtility.HtmlAttributeEncode(Eval("email").ToString()) %>"><%# HttpUtility.HtmlEncode(Eval("UserName").ToString()) %></a></ItemTemplate>
				<SeparatorTemplate>, </SeparatorTemplate>
			</asp:Repeater>
			<a id="lnkAddSubscriber" runat="server" href="javascript:void(0)" onclick="$('#spanAddSubscriber').toggle();">add a subscriber</a>
			<span id="spanAddSubscriber" style="display:none">
				<crm:UserTextBox ID="tbUserAdd" runat="server" />
				<asp:Button ID="btnAddSubscriber" runat="server" Text="Add" OnClick="btnAddSubscriber_Click" />
			</span>
		</div>
	</ContentTemplate>
</asp:UpdatePanel>
<div id="divAdd" runat="server" class="addform">
	<asp:UpdatePanel ID="updatePanel1" runat="server">
		<Triggers>
			<asp:PostBackTrigger ControlID="btnAddCommentWithAttach" />
		</Triggers>
		<ContentTemplate>
			<asp:TextBox ID="tbNewComment" runat="server" TextMode="MultiLine" Rows="4" Columns="70" /><br />
			type: <asp:DropDownList ID="ddlType" runat="server">
				<asp:ListItem Value="1" Text="Misc" />
				<asp:ListItem Value="2" Text="Meeting" />
				<asp:ListItem Value="3" Text="Phonecall" />
			</asp:DropDownList>
			date: <asp:TextBox ID="tbDate" runat="server" CssClass="datepick" Columns="10" />
			<span id="divProject" runat="server">project: <asp:DropDownList ID="ddlProjects" runat="server" EnableViewState="false" /></span>
			<span id="divContactsCompanies" runat="server">regarding: <input type="text" class="attachto" />
				<input type="hidden" name="inputAttachToCompany" />
				<input type="hidden" name="inputAttachToContact" /></span>
			<br />
			file: <asp:FileUpload ID="file1" runat="server" /> <span id="spanDemo" runat="server" class="grey"></span>
			<crm:GoogleDocsPicker ID="gdPicker" runat="server" />
			<br />
			<asp:CheckBox ID="cbSendToEntity" runat="server" Visible="false" />
			subject: <asp:TextBox ID="tbSubject" runat="server" Columns="40" />
			<br />
			<asp:CheckBox ID="cbSetTask" runat="server" Text="also make it a task," />
			due <asp:TextBox ID="tbDueDate" runat="server" CssClass="datepick" Columns="10" />
			<asp:CheckBox ID="cbSendReminder" runat="server" Text="send reminder" />
			assign to <asp:DropDownList ID="ddlUsers" runat="server" />
			<br />
			<asp:Button ID="btnAddCommentNoAttach" runat="server" Text="Add note" OnClick="btnAddCommentNoAttach_Click" OnClientClick="return AddCommentClick();" />
			<asp:Button ID="btnAddCommentWithAttach" runat="server" Text="Add note" OnClick="btnAddCommentWithAttach_Click" style="display:none" />
		</ContentTemplate>
	</asp:UpdatePanel>
</div>
<div id="divHelp" runat="server" class="grey">You can use [b]bold[/b], [i]italic[/i], [u]underline[/u], [quote]quote[/quote] and [url]address[/url].</div>
<asp:UpdatePanel ID="updatePanelCommentsList" runat="server" UpdateMode="Conditional">
	<ContentTemplate>
		<table class="comments">
			<asp:Repeater ID="rptComments" runat="server" OnItemDataBound="rptComments_ItemDataBound">
				<ItemTemplate>
					<tr id="trDay" runat="server" visible="false">
						<td colspan="2"><b><%# GetDateDayName(Eval("CommentDate")) %></b></td>
					</tr>
					<tr class="<%# GetCssClassName(Eval("UserName"), Eval("CommentType")) %>">
						<td class="nowrap">
							<%# ((DateTime)Eval("CommentDate")).ToString("t") %><br />
							<%# Eval("UserID") is DBNull ? "" : "<a href=\"ViewUser.aspx?UserID=" + Eval("UserID") + "\">" + HttpUtility.HtmlEncode(Eval("UserName").ToString()) + "</a><br />" %>
							<span class="grey"><%# GetEntryType(Eval("CommentType")) %></span>
						</td>
						<td>
							<div class="commentbody"><%# Eval("Body").ToString().BBCode2HTML("", true) %></div>
							<%# GetAttachmentLink(Eval("FileID"), Eval("FileName"), Eval("GoogleDriveUrl")) %>
							<span class="grey"><%# GetCompanyOrContactOrProjectLink(Container.DataItem) %></span>
							<textarea id="commentRaw<%# Eval("CommentID") %>" style="display:none"><%# HttpUtility.HtmlEncode(Eval("Body").ToString()) %></textarea>
							<a href="javascript:void(0)" onclick="EditComment(<%# Eval("CommentID") %>);">edit</a>
						</td>
					</tr>
				</ItemTemplate>
			</asp:Repeater>
		</table>
	</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdatePanel ID="UpdatePanel3" runat="server">
	<ContentTemplate>
		<div id="divEditComment" class="editbox" style="display:none">
			<asp:TextBox ID="tbEditedCommentText" runat="server" TextMode="MultiLine" Rows="6" Columns="70" /><br />
			<asp:HiddenField ID="fldEditedCommentId" runat="server" />
			<asp:Button ID="btnEdit" runat="server" Text="Save" OnClick="btnEdit_Click" />
			<asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" OnClientClick="return confirm('Delete this note?');" />
			<a href="javascript:void(0)" onclick="$('#divEditComment').hide();">cancel</a>
		</div>
	</ContentTemplate>
</asp:UpdatePanel>
<script type="text/javascript">
	function EditComment(id) {
		$("#<%= fldEditedCommentId.ClientID %>").val(id);
		$("#<%= tbEditedCommentText.ClientID %>").val($("#commentRaw" + id).val());
		$("#divEditComment").show();
	}

	//a chosen file needs a full postback, so the other button posts it
	function AddCommentClick() {
		var file = document.getElementById("<%= file1.ClientID %>");
		if (file && file.value) {
			document.getElementById("<%= btnAddCommentWithAttach.ClientID %>").click();
			return false;
		}
		return true;
	}
</script>

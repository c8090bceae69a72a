<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="Files.cs" Inherits="ZendeBex.Files" %>
<%@ Register Src="~/GoogleDocsPicker.ascx" TagName="GoogleDocsPicker" TagPrefix="crm" %>
<asp:ScriptManagerProxy ID="ScriptManagerProxy1" runat="server">
	<Services>
		<asp:ServiceReference Path="~/AjaxWebService.asmx" />
	</Services>
</asp:ScriptManagerProxy>
<table class="files">
	<asp:Repeater ID="rptFiles" runat="server">
		<ItemTemplate>
			<tr>
				<td><%# GetAttachmentLink(Eval("FileID"), Eval("FileName"), Eval("GoogleDriveUrl")) %></td>
				<td class="grey"><%# GetCompanyOrContactOrProjectLink(Container.DataItem) %></td>
				<td><a href="javascript:void(0)" onclick="DeleteFile(<%# Eval("FileID") %>, this);">delete</a></td>
			</tr>
		</ItemTemplate>
	</asp:Repeater>
</table>
<p class="addform">
	file: <asp:FileUpload ID="file1" runat="server" />
	<crm:GoogleDocsPicker ID="gdPicker" runat="server" />
	<asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
</p>
<script type="text/javascript">
	function DeleteFile(id, link) {
		if (!confirm("Delete this file and the note it came with?")) return;
		ZendeBex.AjaxWebService.DeleteFile(id, function () { $(link).closest("tr").remove(); });
	}
</script>

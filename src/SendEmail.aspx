<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" Inherits="ZendeBex.SendEmail" CodeBehind="SendEmail.aspx.cs" Title="Send email" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2><asp:Label ID="lblDetails" runat="server" Text="Send email" /></h2>
<table>
	<tr><td>From:</td><td><%= HttpUtility.HtmlEncode(_fromEmail) %></td></tr>
	<tr><td>Reply to:</td><td><%= HttpUtility.HtmlEncode(_replyToEmail) %></td></tr>
	<tr><td>To:</td><td>
		<asp:UpdatePanel ID="updatePanel2" runat="server">
			<ContentTemplate>
				<asp:Repeater ID="rptRecipients" runat="server" OnItemCommand="rptRecipients_ItemCommand">
					<ItemTemplate>
						<div><%# (bool)Eval("IsCompanyNotContact") ? "company" : "contact" %>:
							<a href="<%# (bool)Eval("IsCompanyNotContact") ? "CompanyView.aspx?CompanyID=" : "ContactView.aspx?ContactID=" %><%# Eval("EntityID") %>"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Name"))) %></a>
							<asp:LinkButton runat="server" CommandName="remove" CommandArgument='<%# Eval("ID") %>' Text="remove" /></div>
					</ItemTemplate>
				</asp:Repeater>
				<asp:TextBox ID="tbAddNew" runat="server" Text="type for suggestions" onfocus="if (this.value == 'type for suggestions') this.value = '';" />
				<input type="hidden" id="inputAddCompany" name="inputAddCompany" value="" />
				<input type="hidden" id="inputAddContact" name="inputAddContact" value="" />
				<asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
			</ContentTemplate>
		</asp:UpdatePanel>
	</td></tr>
	<tr><td>Subject:</td><td><asp:TextBox ID="tbSubj" runat="server" Columns="60" /></td></tr>
	<tr><td>Text:</td><td><asp:TextBox ID="tbBody" runat="server" TextMode="MultiLine" Rows="12" Columns="60" /></td></tr>
	<tr><td>Attachments:</td><td><asp:FileUpload ID="fileUpload" runat="server" multiple="multiple" /></td></tr>
	<tr><td></td><td><asp:Button ID="btnSend" runat="server" Text="Send" OnClick="btnSend_Click" /></td></tr>
</table>
<script type="text/javascript">
Sys.Application.add_load(function () {
	$("#<%= tbAddNew.ClientID %>").autocomplete({
		source: "ajaxsearchautocomplete.ashx",
		select: function (event, ui) {
			$("#inputAddCompany").val(ui.item.type == "company" ? ui.item.id : "");
			$("#inputAddContact").val(ui.item.type == "contact" ? ui.item.id : "");
			$("#<%= tbAddNew.ClientID %>").val(ui.item.value);
			$("#<%= btnAdd.ClientID %>").click();
			return false;
		}
	});
});
</script>
</asp:Content>

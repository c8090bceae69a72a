<%@ Page Title="Project" Language="C#" MasterPageFile="~/ZendeBexPrint.master" AutoEventWireup="true" CodeBehind="ProjectPrint.aspx.cs" Inherits="ZendeBex.ProjectPrint" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><asp:Label ID="lblName" runat="server" /></h2>
	<table>
		<tr><td>Name:</td><td><asp:Label ID="lblName2" runat="server" /></td></tr>
		<tr><td>Assigned to:</td><td><a id="lnkAssignedTo" runat="server"></a></td></tr>
		<asp:Repeater ID="rptCustomFields" runat="server">
			<ItemTemplate>
				<tr>
					<td><%# HttpUtility.HtmlEncode(Eval("FieldName")) %>:</td>
					<td><%# HttpUtility.HtmlEncode(ShowCustomFieldValue(Eval("FieldID"), Eval("Type"), Eval("Value"))) %></td>
				</tr>
			</ItemTemplate>
		</asp:Repeater>
	</table>
</asp:Content>

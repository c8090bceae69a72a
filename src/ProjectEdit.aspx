<%@ Page Title="Project" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="ProjectEdit.aspx.cs" Inherits="ZendeBex.ProjectEdit" %>
<%@ Register Src="~/TagsTextBox.ascx" TagName="TagsTextBox" TagPrefix="uc" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><asp:Label ID="lblTitle" runat="server" Text="Project" /></h2>
	<table>
		<tr id="trRelated" runat="server" visible="false">
			<td colspan="2"><asp:Label ID="lblRelated" runat="server" /></td>
		</tr>
		<tr>
			<td>Name:</td>
			<td>
				<asp:TextBox ID="tbName" runat="server" MaxLength="255" />
				<asp:RequiredFieldValidator ID="rqvName" runat="server" ControlToValidate="tbName" Display="Dynamic" ErrorMessage="Name is required" />
				<asp:CustomValidator ID="cvldUnqueName" runat="server" ControlToValidate="tbName" Display="Dynamic" OnServerValidate="cvldUnqueName_ServerValidate" ErrorMessage="A project with this name already exists" />
			</td>
		</tr>
		<tr>
			<td>Tags:</td>
			<td><uc:TagsTextBox ID="tbTags" runat="server" /></td>
		</tr>
		<tr>
			<td>Value:</td>
			<td>
				<asp:TextBox ID="tbValue" runat="server" />
				<asp:DropDownList ID="ddlCurrency" runat="server">
					<asp:ListItem Value="USD">USD</asp:ListItem>
					<asp:ListItem Value="EUR">EUR</asp:ListItem>
					<asp:ListItem Value="GBP">GBP</asp:ListItem>
					<asp:ListItem Value="CAD">CAD</asp:ListItem>
					<asp:ListItem Value="AUD">AUD</asp:ListItem>
					<asp:ListItem Value="CHF">CHF</asp:ListItem>
					<asp:ListItem Value="JPY">JPY</asp:ListItem>
					<asp:ListItem Value="INR">INR</asp:ListItem>
					<asp:ListItem Value="RUB">RUB</asp:ListItem>
				</asp:DropDownList>
				<asp:CompareValidator ID="cvValueValidator" runat="server" ControlToValidate="tbValue" Operator="DataTypeCheck" Type="Double" Display="Dynamic" ErrorMessage="Value must be a number" />
			</td>
		</tr>
		<tr>
			<td>Assigned to:</td>
			<td><asp:DropDownList ID="ddlAssignTo" runat="server" /></td>
		</tr>
		<asp:Repeater ID="rptCustomFields" runat="server">
			<ItemTemplate>
				<tr>
					<td><%# HttpUtility.HtmlEncode(Eval("FieldName")) %>:</td>
					<td><%# RenderCustomFieldInput(Eval("Type"), Eval("FieldID"), Eval("Value")) %></td>
				</tr>
			</ItemTemplate>
		</asp:Repeater>
		<tr>
			<td></td>
			<td><asp:CheckBox ID="cbClosed" runat="server" Text="Closed" /></td>
		</tr>
		<tr>
			<td></td>
			<td>
				<asp:Button ID="btnSubmit" runat="server" Text="Save" OnClick="btnSubmit_Click" />
				<asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" CausesValidation="false" OnClientClick="return confirm('Delete this project?');" />
			</td>
		</tr>
	</table>
</asp:Content>

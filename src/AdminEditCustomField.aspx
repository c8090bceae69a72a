<%@ Page Title="Edit custom field" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="AdminEditCustomField.aspx.cs" Inherits="ZendeBex.AdminEditCustomField" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><a href="Admin.aspx">Administration</a> &gt; <a href="AdminCustomFields.aspx"><asp:Label ID="lblCustomFields" runat="server" Text="Custom fields" /></a> &gt; <asp:Label ID="lblEdit" runat="server" Text="Edit" /></h2>
	<table>
		<tr><td><asp:Label ID="lblName" runat="server" Text="Name:" /></td><td><asp:TextBox ID="tbName" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblType" runat="server" Text="Type:" /></td><td>
			<asp:DropDownList ID="ddlType" runat="server">
				<asp:ListItem Value="1">Text</asp:ListItem>
				<asp:ListItem Value="2">Date</asp:ListItem>
				<asp:ListItem Value="3">Drop-down</asp:ListItem>
			</asp:DropDownList>
			<asp:Button ID="btnEditOptions" runat="server" Text="Edit options" OnClick="btnEditOptions_Click" />
		</td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbMandatory" runat="server" Text="Mandatory" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbUsedForCompanies" runat="server" Text="Used for companies" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbUsedForContacts" runat="server" Text="Used for contacts" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbUsedForProjects" runat="server" Text="Used for projects" /></td></tr>
		<tr><td><asp:Label ID="lblOrderBy" runat="server" Text="Order:" /></td><td><asp:TextBox ID="tbOrderBy" runat="server" /></td></tr>
		<tr><td></td><td><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" /></td></tr>
	</table>
</asp:Content>

<%@ Page Title="Custom fields" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="AdminCustomFields.aspx.cs" Inherits="ZendeBex.AdminCustomFields" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><a href="Admin.aspx">Administration</a> &gt; <asp:Label ID="lblCustomFields" runat="server" Text="Custom fields" /></h2>
	<asp:DataGrid ID="gridCustomFields" runat="server" AutoGenerateColumns="false" DataKeyField="FieldID"
		OnItemCommand="gridCustomFields_ItemCommand" OnItemDataBound="gridCustomFields_ItemDataBound">
		<Columns>
			<asp:TemplateColumn HeaderText="Name">
				<ItemTemplate><a href="AdminEditCustomField.aspx?FieldID=<%# Eval("FieldID") %>"><%# HttpUtility.HtmlEncode(Eval("FieldName")) %></a></ItemTemplate>
			</asp:TemplateColumn>
			<asp:TemplateColumn HeaderText="Type">
				<ItemTemplate><%# (ZendeBex.BusinessLayer.CustomFieldType)Convert.ToInt32(Eval("Type")) == ZendeBex.BusinessLayer.CustomFieldType.SelectionCombo
					? "Drop-down (<a href=\"AdminCustomFieldOptions.aspx?FieldID=" + Eval("FieldID") + "\">options</a>)"
					: ((ZendeBex.BusinessLayer.CustomFieldType)Convert.ToInt32(Eval("Type"))).ToString() %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:TemplateColumn HeaderText="Used for">
				<ItemTemplate><%# (Convert.ToBoolean(Eval("UsedForCompanies")) ? "companies " : "") + (Convert.ToBoolean(Eval("UsedForContacts")) ? "contacts " : "") + (Convert.ToBoolean(Eval("UsedForProjects")) ? "projects" : "") %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:TemplateColumn HeaderText="Mandatory">
				<ItemTemplate><%# Convert.ToBoolean(Eval("Mandatory")) ? "yes" : "" %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:ButtonColumn ButtonType="LinkButton" CommandName="Delete" Text="delete" />
		</Columns>
	</asp:DataGrid>

	<h3><asp:Label ID="lblCreateNew" runat="server" Text="Add a field" /></h3>
	<table>
		<tr><td>Name:</td><td><asp:TextBox ID="tbFieldName" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblType" runat="server" Text="Type:" /></td><td>
			<asp:DropDownList ID="ddlType" runat="server">
				<asp:ListItem Value="1">Text</asp:ListItem>
				<asp:ListItem Value="2">Date</asp:ListItem>
				<asp:ListItem Value="3">Drop-down</asp:ListItem>
			</asp:DropDownList>
		</td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbMandatory" runat="server" Text="Mandatory" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbUsedForCompanies" runat="server" Text="Used for companies" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbUsedForContacts" runat="server" Text="Used for contacts" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbUsedForProjects" runat="server" Text="Used for projects" /></td></tr>
		<tr><td></td><td><asp:Button ID="btnAddField" runat="server" Text="Add" OnClick="btnAddField_Click" /></td></tr>
	</table>
</asp:Content>

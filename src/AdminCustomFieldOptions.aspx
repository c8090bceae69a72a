<%@ Page Title="Drop-down options" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="AdminCustomFieldOptions.aspx.cs" Inherits="ZendeBex.AdminCustomFieldOptions" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><a href="Admin.aspx">Administration</a> &gt; <a href="AdminCustomFields.aspx"><asp:Label ID="lblCustomFields" runat="server" Text="Custom fields" /></a>
		&gt; <a href="AdminEditCustomField.aspx?FieldID=<%= _fieldId %>"><asp:Label ID="lblEdit" runat="server" Text="Edit" /></a>
		&gt; <asp:Label ID="lblEditFieldOptions" runat="server" Text="Options" /></h2>
	<asp:DataGrid ID="gridOptions" runat="server" AutoGenerateColumns="false" DataKeyField="OptionID"
		OnItemCommand="gridOptions_ItemCommand" OnItemDataBound="gridOptions_ItemDataBound">
		<Columns>
			<asp:BoundColumn HeaderText="ID" DataField="OptionID" />
			<asp:TemplateColumn HeaderText="Option">
				<ItemTemplate><%# HttpUtility.HtmlEncode(Eval("OptionValue")) %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:ButtonColumn ButtonType="LinkButton" CommandName="Delete" Text="delete" />
		</Columns>
	</asp:DataGrid>
	<h3><asp:Label ID="lblCreateNew" runat="server" Text="Add an option" /></h3>
	<asp:TextBox ID="tbOptionValue" runat="server" />
	<asp:Button ID="btnAddOption" runat="server" Text="Add" OnClick="btnAddOption_Click" />
</asp:Content>

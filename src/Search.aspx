<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" Inherits="ZendeBex.Search" CodeBehind="Search.cs" Title="Search" %>
<%@ Import Namespace="ZendeBex.BusinessLayer" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2>Search</h2>
<asp:Panel runat="server" DefaultButton="btnSearch">
<p><asp:TextBox ID="tbSearch" runat="server" /> <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" /> (3 characters at least)</p>
<asp:Repeater ID="rptCustomFields" runat="server">
	<HeaderTemplate><table></HeaderTemplate>
	<ItemTemplate><tr><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("FieldName"))) %>:</td><td><%# CustomFields.RenderCustomFieldInput(Eval("Type"), Eval("FieldID"), null, true, true) %></td></tr></ItemTemplate>
	<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
</asp:Panel>

<asp:DataGrid ID="gridCompanies" runat="server" AutoGenerateColumns="false" Caption="Companies" CssClass="grid">
	<Columns>
		<asp:HyperLinkColumn HeaderText="Name" DataTextField="Name" DataNavigateUrlField="CompanyID" DataNavigateUrlFormatString="CompanyView.aspx?CompanyID={0}" />
		<asp:BoundColumn HeaderText="Email" DataField="Email" />
		<asp:BoundColumn HeaderText="Phone" DataField="Phone" />
		<asp:BoundColumn HeaderText="City" DataField="City" />
		<asp:BoundColumn HeaderText="Country" DataField="Country" />
	</Columns>
</asp:DataGrid>

<asp:DataGrid ID="gridContacts" runat="server" AutoGenerateColumns="false" Caption="Contacts and leads" CssClass="grid">
	<Columns>
		<asp:HyperLinkColumn HeaderText="Name" DataTextField="Name" DataNavigateUrlField="ContactID" DataNavigateUrlFormatString="ContactView.aspx?ContactID={0}" />
		<asp:BoundColumn HeaderText="Email" DataField="Email" />
		<asp:BoundColumn HeaderText="Phone" DataField="Phone" />
		<asp:BoundColumn HeaderText="City" DataField="City" />
		<asp:BoundColumn HeaderText="Country" DataField="Country" />
	</Columns>
</asp:DataGrid>
</asp:Content>

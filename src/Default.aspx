<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="_Default.cs" Inherits="ZendeBex._Default" Title="Home" %>
<%@ Register Src="~/Comments.ascx" TagName="Comments" TagPrefix="crm" %>
<%@ Register Src="~/Tasks.ascx" TagName="Tasks" TagPrefix="crm" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="tabmenu2" runat="server">
	<ul>
		<li id="liComments" runat="server"><a href="Default.aspx"><asp:Label ID="lblHistory" runat="server" Text="History" /></a></li>
		<li id="liTasks" runat="server"><a href="Default.aspx?Tasks=1"><asp:Label ID="lblTasks" runat="server" Text="Tasks" /></a></li>
	</ul>
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<p id="totals">
	<a href="Companies.aspx">Companies</a>: <b><%= NumberOfCompanies %></b> |
	<a href="Contacts.aspx">Contacts</a>: <b><%= NumberOfContacts %></b> |
	<a href="Contacts.aspx?Leads=1">Leads</a>: <b><%= NumberOfLeads %></b> |
	<a href="Projects.aspx">Projects</a>: <b><%= NumberOfProjects %></b>
</p>
<asp:UpdatePanel ID="UpdatePanel2" runat="server">
	<ContentTemplate>
		<asp:CheckBox ID="cbShowMine" runat="server" AutoPostBack="true" OnCheckedChanged="cbShowMine_CheckedChanged" Text="only what is assigned to me" onclick="ToggleCookie('onlyAssignedToMe', this);" />
		<crm:Tasks ID="Tasks1" runat="server" ReadOnly="true" ShowClosedBtnHidden="true" ShowContactLinks="true" ShowCompanyLinks="true" ShowProjectLinks="true" />
		<crm:Comments ID="Comments1" runat="server" ReadOnly="true" ShowContactLinks="true" ShowCompanyLinks="true" ShowProjectLinks="true" />
	</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
	<ContentTemplate>
		<asp:LinkButton ID="btnMore" runat="server" Text="more..." OnClick="btnMore_Click" />
	</ContentTemplate>
</asp:UpdatePanel>
</asp:Content>

<%@ Page Title="Administration" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="Admin.aspx.cs" Inherits="ZendeBex.Admin" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<div id="divUpgrade" runat="server">A new version is available.</div>
	<h2>Administration</h2>
	<p><a href="AdminSettings.aspx"><asp:Label ID="lnkSettings" runat="server" Text="Settings" /></a><br />
		<asp:Label ID="lblSettings" runat="server" Text="General, outgoing and incoming mail settings" /></p>
	<p><a href="AdminUsers.aspx"><asp:Label ID="lnkUsers" runat="server" Text="Users" /></a><br />
		<asp:Label ID="lblUsers" runat="server" Text="Create, edit and delete users" /></p>
	<p><a href="AdminCustomFields.aspx"><asp:Label ID="lnkCustomFields" runat="server" Text="Custom fields" /></a><br />
		<asp:Label ID="lblCustomFields" runat="server" Text="Custom fields of companies, contacts and projects" /></p>
</asp:Content>

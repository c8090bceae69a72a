<%@ Page Title="Create user" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="AdminCreateUser.aspx.cs" Inherits="ZendeBex.AdminCreateUser" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><a href="Admin.aspx">Administration</a> &gt; <a href="AdminUsers.aspx"><asp:Label ID="lblUsers" runat="server" Text="Users" /></a> &gt; <asp:Label ID="lblCreate" runat="server" Text="Create" /></h2>
	<h3><asp:Label ID="lblCreateUser" runat="server" Text="Create a user" /></h3>
	<table>
		<tr><td><asp:Label ID="lblUsername" runat="server" Text="Username:" /></td><td><asp:TextBox ID="tbUsername" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblEmail" runat="server" Text="Email:" /></td><td><asp:TextBox ID="tbEmail" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblFirstname" runat="server" Text="First name:" /></td><td><asp:TextBox ID="tbFirstName" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblLastName" runat="server" Text="Last name:" /></td><td><asp:TextBox ID="tbLastName" runat="server" /></td></tr>
		<tr id="trPsw" runat="server"><td><asp:Label ID="lblPsw" runat="server" Text="Password:" /></td><td><asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></td></tr>
		<tr><td></td><td id="tbAdmin" runat="server"><asp:CheckBox ID="cbAdmin" runat="server" Text="Administrator" /></td></tr>
		<tr><td></td><td><asp:Button ID="btnCreate" runat="server" Text="Create" OnClick="btnCreate_Click" /></td></tr>
	</table>
</asp:Content>

<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="ZendeBex.Login" Title="Login" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="tabmenu2" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2><span id="spanTitle" runat="server"></span></h2>
<h3><asp:Label ID="lblTitle" runat="server" Text="Login" /></h3>
<table>
	<tr>
		<td><asp:Label ID="lblUsername" runat="server" Text="Username:" AssociatedControlID="tbUsername" /></td>
		<td><asp:TextBox ID="tbUsername" runat="server" />
			<asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="tbUsername" ErrorMessage="required" Display="Dynamic" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblPassword" runat="server" Text="Password:" AssociatedControlID="tbPassword" /></td>
		<td><asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></td>
	</tr>
	<tr>
		<td></td>
		<td><asp:CheckBox ID="cbRememberMe" runat="server" /><asp:Label ID="lblReminder" runat="server" Text="remember me" AssociatedControlID="cbRememberMe" /></td>
	</tr>
	<tr>
		<td></td>
		<td><asp:Button ID="btnLogin" runat="server" Text="Login" OnClick="btnLogin_Click" /></td>
	</tr>
	<tr id="trRegister" runat="server">
		<td></td>
		<td><asp:Label ID="lblNoAccount" runat="server" Text="No account?" /> <a href="Register.aspx"><asp:Label ID="lblRegister" runat="server" Text="Register" /></a></td>
	</tr>
	<tr>
		<td></td>
		<td><a href="LostPassword.aspx"><asp:Label ID="lblLostPsw" runat="server" Text="Lost your password?" /></a></td>
	</tr>
</table>
</asp:Content>

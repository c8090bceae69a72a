<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="Register.cs" Inherits="ZendeBex.Register" Title="Register" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="tabmenu2" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h3><asp:Label ID="lblTitle" runat="server" Text="Register" /></h3>
<table>
	<tr><td><asp:Label ID="lblUsername" runat="server" Text="Username:" AssociatedControlID="txUsername" /></td>
		<td><asp:TextBox ID="txUsername" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblEmail" runat="server" Text="Email:" AssociatedControlID="txEmail" /></td>
		<td><asp:TextBox ID="txEmail" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblFirstName" runat="server" Text="First name:" AssociatedControlID="tbFirstName" /></td>
		<td><asp:TextBox ID="tbFirstName" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblLastName" runat="server" Text="Last name:" AssociatedControlID="tbLastName" /></td>
		<td><asp:TextBox ID="tbLastName" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblPsw" runat="server" Text="Password:" AssociatedControlID="txPsw" /></td>
		<td><asp:TextBox ID="txPsw" runat="server" TextMode="Password" /></td></tr>
	<tr><td><asp:Label ID="lblPsw2" runat="server" Text="Confirm password:" AssociatedControlID="txConfirmPsw" /></td>
		<td><asp:TextBox ID="txConfirmPsw" runat="server" TextMode="Password" /></td></tr>
	<tr><td><asp:Label ID="lblCode" runat="server" Text="Code from the picture:" AssociatedControlID="txImgCode" /></td>
		<td><img src="CaptchaImage.ashx" alt="code" /><br /><asp:TextBox ID="txImgCode" runat="server" autocomplete="off" /></td></tr>
	<tr><td></td>
		<td><asp:Button ID="btnRegister" runat="server" Text="Register" OnClick="btnRegister_Click" /></td></tr>
</table>
<p class="overdue">
	<asp:Label ID="lblErrReq" runat="server" Visible="false" Text="Username, email and password are required." />
	<asp:Label ID="lblErrPsw" runat="server" Visible="false" Text="The passwords do not match." />
	<asp:Label ID="lblErrUnameTaken" runat="server" Visible="false" Text="This username or email is already taken." />
	<asp:Label ID="lblErrWrongCode" runat="server" Visible="false" Text="The code does not match the picture, try the new one." />
</p>
<p><asp:Label ID="lblSuccess" runat="server" Visible="false" Text="You are registered." /></p>
</asp:Content>

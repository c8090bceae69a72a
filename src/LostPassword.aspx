<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="LostPassword.aspx.cs" Inherits="ZendeBex.LostPassword" Title="Lost password" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="tabmenu2" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h3>Lost password</h3>
<p>
	<asp:Label ID="lblEmail" runat="server" Text="Your email:" AssociatedControlID="tbEmail" />
	<asp:TextBox ID="tbEmail" runat="server" />
	<asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="tbEmail" ErrorMessage="required" Display="Dynamic" />
	<asp:Button ID="btnSend" runat="server" Text="Send me a new password" OnClick="btnSend_Click" />
</p>
<p><asp:Label ID="lblNotFound" runat="server" Visible="false" CssClass="overdue" Text="No user with this email was found." /></p>
<p><asp:Label ID="lblResult" runat="server" Visible="false" Text="A new password has been sent to your email." /></p>
<p><a href="Login.aspx"><asp:Label ID="lblReturn" runat="server" Text="Back to login" /></a></p>
</asp:Content>

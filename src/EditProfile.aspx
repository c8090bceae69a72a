<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="EditProfile.cs" Inherits="ZendeBex.EditProfile" Title="My profile" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="tabmenu2" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h3>My profile</h3>
<p><asp:Label ID="lblResult" runat="server" Visible="false" /></p>
<table>
	<tr><td><asp:Label ID="lblUsername" runat="server" Text="Username:" AssociatedControlID="txUsername" /></td>
		<td><asp:TextBox ID="txUsername" runat="server" />
			<asp:RequiredFieldValidator ID="reqUsername" runat="server" ControlToValidate="txUsername" ValidationGroup="profile" ErrorMessage="required" Display="Dynamic" /></td></tr>
	<tr><td><asp:Label ID="lblEmail" runat="server" Text="Email:" AssociatedControlID="txEmail" /></td>
		<td><asp:TextBox ID="txEmail" runat="server" />
			<asp:RequiredFieldValidator ID="reqEmail" runat="server" ControlToValidate="txEmail" ValidationGroup="profile" ErrorMessage="required" Display="Dynamic" /></td></tr>
	<tr><td><asp:Label ID="lblFirstName" runat="server" Text="First name:" AssociatedControlID="txFirstName" /></td>
		<td><asp:TextBox ID="txFirstName" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblLastName" runat="server" Text="Last name:" AssociatedControlID="txLastName" /></td>
		<td><asp:TextBox ID="txLastName" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblPhone" runat="server" Text="Phone:" AssociatedControlID="txPhone" /></td>
		<td><asp:TextBox ID="txPhone" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblLocation" runat="server" Text="Location:" AssociatedControlID="txLocation" /></td>
		<td><asp:TextBox ID="txLocation" runat="server" /></td></tr>
	<tr><td>Email signature:</td>
		<td><asp:TextBox ID="tbEmailSignature" runat="server" TextMode="MultiLine" Rows="4" Columns="40" /></td></tr>
	<tr><td></td>
		<td><asp:Button ID="btnSave" runat="server" Text="Save" ValidationGroup="profile" OnClick="btnSave_Click" /></td></tr>
</table>
<h3>Change password</h3>
<table>
	<tr><td><asp:Label ID="lblNewPsw" runat="server" Text="New password:" AssociatedControlID="txPassword" /></td>
		<td><asp:TextBox ID="txPassword" runat="server" TextMode="Password" />
			<asp:RequiredFieldValidator ID="reqPassword" runat="server" ControlToValidate="txPassword" ValidationGroup="password" ErrorMessage="required" Display="Dynamic" /></td></tr>
	<tr><td><asp:Label ID="lblConfPsw" runat="server" Text="Confirm password:" AssociatedControlID="txConfirmPsw" /></td>
		<td><asp:TextBox ID="txConfirmPsw" runat="server" TextMode="Password" />
			<asp:RequiredFieldValidator ID="reqConfPsw" runat="server" ControlToValidate="txConfirmPsw" ValidationGroup="password" ErrorMessage="required" Display="Dynamic" /></td></tr>
	<tr><td></td>
		<td><asp:Button ID="btnChangePsw" runat="server" Text="Change password" ValidationGroup="password" OnClick="btnChangePsw_Click" /></td></tr>
</table>
</asp:Content>

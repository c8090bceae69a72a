<%@ Page Title="Edit user" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="AdminEditUser.aspx.cs" Inherits="ZendeBex.AdminEditUser" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><a href="Admin.aspx">Administration</a> &gt; <a href="AdminUsers.aspx"><asp:Label ID="lblUsers" runat="server" Text="Users" /></a> &gt; <asp:Label ID="lblCreate" runat="server" Text="Edit" /></h2>
	<h3><asp:Label ID="lblEditUser2" runat="server" Text="Edit user" /> <a id="lnkUser" runat="server"></a></h3>
	<table>
		<tr><td><asp:Label ID="lblUsername" runat="server" Text="Username:" /></td><td><asp:TextBox ID="tbUsername" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblEmail" runat="server" Text="Email:" /></td><td><asp:TextBox ID="tbEmail" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblFirstName" runat="server" Text="First name:" /></td><td><asp:TextBox ID="tbFirstName" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblLastName" runat="server" Text="Last name:" /></td><td><asp:TextBox ID="tbLastName" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblPhone" runat="server" Text="Phone:" /></td><td><asp:TextBox ID="txPhone" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblLocation" runat="server" Text="Location:" /></td><td><asp:TextBox ID="txLocation" runat="server" /></td></tr>
		<tr><td>Email signature:</td><td><asp:TextBox ID="tbEmailSignature" runat="server" TextMode="MultiLine" Rows="3" Columns="40" /></td></tr>
		<tr><td><asp:Label ID="lblNotes" runat="server" Text="Notes:" /></td><td><asp:TextBox ID="tbNotes" runat="server" TextMode="MultiLine" Rows="3" Columns="40" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbIsAdmin" runat="server" Text="Administrator" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbDisabled" runat="server" Text="Disabled" /></td></tr>
		<tr><td></td><td>
			<asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
			<asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
			<asp:Button ID="btnADSync" runat="server" Text="Sync from Active Directory" OnClick="btnADSync_Click" />
		</td></tr>
	</table>
	<h3>Reset password</h3>
	<table>
		<tr><td>New password:</td><td><asp:TextBox ID="tbPass" runat="server" TextMode="Password" /></td></tr>
		<tr><td>Confirm:</td><td><asp:TextBox ID="tbPassConfirm" runat="server" TextMode="Password" /></td></tr>
		<tr><td></td><td>
			<asp:Button ID="btnChangePassword" runat="server" Text="Change password" OnClick="btnChangePassword_Click" />
			<asp:Label ID="lblPswResult" runat="server" Visible="false" Text="The password has been changed." />
		</td></tr>
	</table>
</asp:Content>

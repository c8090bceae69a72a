<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="ViewUser.aspx.cs" Inherits="ZendeBex.ViewUser" Title="User" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="tabmenu2" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h3><asp:Label ID="lblTitle" runat="server" Text="User profile" />
	<a id="lnkEdit" runat="server"><asp:Label ID="lblEdit" runat="server" Text="edit" /></a></h3>
<table>
	<tr><td><asp:Label ID="lblUsernameTitle" runat="server" Text="Username:" /></td>
		<td><asp:Label ID="lblUsername" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblFirstNameTitle" runat="server" Text="First name:" /></td>
		<td><asp:Label ID="lblFirstName" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblLastNameTitle" runat="server" Text="Last name:" /></td>
		<td><asp:Label ID="lblLastName" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblEmailTitle" runat="server" Text="Email:" /></td>
		<td><a id="lnkEmail" runat="server"></a></td></tr>
	<tr><td><asp:Label ID="lblPhone" runat="server" Text="Phone:" /></td>
		<td><asp:Label ID="lblPhoneValue" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblLocation" runat="server" Text="Location:" /></td>
		<td><asp:Label ID="lblLocationValue" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblNotesTitle" runat="server" Text="Notes:" /></td>
		<td><asp:Label ID="lblNotes" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblCompaniesCount" runat="server" Text="Companies assigned:" /></td>
		<td><a id="lnkUserCompanies" runat="server"></a></td></tr>
	<tr><td><asp:Label ID="lblContactsCount" runat="server" Text="Contacts assigned:" /></td>
		<td><a id="lnkUserContacts" runat="server"></a></td></tr>
	<tr><td><asp:Label ID="lblProjectsCount" runat="server" Text="Projects assigned:" /></td>
		<td><a id="lnkUserProjects" runat="server"></a></td></tr>
	<tr><td><asp:Label ID="lblLastSeen" runat="server" Text="Last seen:" /></td>
		<td><asp:Label ID="lblLastSeenValue" runat="server" /></td></tr>
	<tr><td><asp:Label ID="lblIP" runat="server" Text="IP address:" /></td>
		<td><asp:Label ID="lblIPValue" runat="server" /></td></tr>
</table>
</asp:Content>

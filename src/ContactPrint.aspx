<%@ Page Language="C#" MasterPageFile="~/ZendeBexPrint.master" AutoEventWireup="true" Inherits="ZendeBex.ContactPrint" CodeBehind="ContactPrint.aspx.cs" Title="Contact" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2><asp:Label ID="lblName" runat="server" /> <asp:Label ID="lblTitle" runat="server" /> <asp:Label ID="lblAt" runat="server" Text="at" /> <a id="aCompany2" runat="server"></a></h2>
<table>
	<tr><td>Tags:</td><td><asp:Label ID="lblTags" runat="server" /></td></tr>
	<tr><td>Assigned to:</td><td><a id="lnkAssignedTo" runat="server"></a></td></tr>
	<tr><td>Company:</td><td><a id="aCompany1" runat="server"></a></td></tr>
	<tr><td>Title:</td><td><asp:Label ID="lblTitle2" runat="server" /></td></tr>
	<tr><td>Email:</td><td><asp:Label ID="lblEmail" runat="server" /></td></tr>
	<tr><td>Phone:</td><td><asp:Label ID="lblPhone" runat="server" /></td></tr>
	<tr><td>Fax:</td><td><asp:Label ID="lblFax" runat="server" /></td></tr>
	<tr><td>Mobile:</td><td><asp:Label ID="lblMobilePhone" runat="server" /></td></tr>
	<tr><td>Address:</td><td><asp:Label ID="lblAddress1" runat="server" /><br /><asp:Label ID="lblAddress2" runat="server" /></td></tr>
	<tr><td>Postal code:</td><td><asp:Label ID="lblPostalCode" runat="server" /></td></tr>
	<tr><td>City:</td><td><asp:Label ID="lblCity" runat="server" /></td></tr>
	<tr><td>State/Region:</td><td><asp:Label ID="lblStateRegion" runat="server" /></td></tr>
	<tr><td>Country:</td><td><asp:Label ID="lblCountry" runat="server" /></td></tr>
	<asp:Repeater ID="rptCustomFields" runat="server">
		<ItemTemplate><tr><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("FieldName"))) %>:</td><td><%# HttpUtility.HtmlEncode(ShowCustomFieldValue(Eval("FieldID"), Eval("Type"), Eval("Value"))) %></td></tr></ItemTemplate>
	</asp:Repeater>
	<tr><td>Notes:</td><td><asp:Label ID="lblComments" runat="server" /></td></tr>
</table>
</asp:Content>

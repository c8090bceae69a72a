<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" Inherits="ZendeBex.ContactView" CodeBehind="ContactView.cs" %>
<%@ Import Namespace="ZendeBex.BusinessLayer" %>
<%@ Register Src="~/Comments.ascx" TagName="Comments" TagPrefix="uc" %>
<%@ Register Src="~/Tasks.ascx" TagName="Tasks" TagPrefix="uc" %>
<%@ Register Src="~/Files.ascx" TagName="Files" TagPrefix="uc" %>
<%@ Register Src="~/Projects1.ascx" TagName="Projects1" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="tabmenu2" runat="server">
	<ul>
		<li id="liComments" runat="server"><a href="ContactView.aspx?ContactID=<%= _contactId %>"><asp:Label ID="lblHistory" runat="server" Text="History" /></a></li>
		<li id="liTasks" runat="server"><a href="ContactView.aspx?ContactID=<%= _contactId %>&amp;Tasks=1"><asp:Label ID="lblTasks" runat="server" Text="Tasks" /></a></li>
		<li id="liFiles" runat="server"><a href="ContactView.aspx?ContactID=<%= _contactId %>&amp;Files=1"><asp:Label ID="lblFiles" runat="server" Text="Files" /></a></li>
		<li id="liProjects" runat="server"><a href="ContactView.aspx?ContactID=<%= _contactId %>&amp;Projects=1"><asp:Label ID="lblProjects" runat="server" Text="Projects" /></a></li>
	</ul>
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2><img src="<%= Contact.GetContactImagePath(_contactId, Cmd) %>" alt="" width="48" /> <asp:Label ID="lblName" runat="server" /> <asp:Label ID="lblTitle" runat="server" CssClass="grey" /> <asp:Label ID="lblAt" runat="server" Text="at" /> <a id="aCompany2" runat="server"></a></h2>
<p>
	<a href="ContactEdit.aspx?ContactID=<%= _contactId %>">edit</a>
	| <a href="ProjectEdit.aspx?ContactID=<%= _contactId %>">new project</a>
	| <a href="SendEmail.aspx?ContactID=<%= _contactId %>">send email</a>
	| <a href="ContactPrint.aspx?ContactID=<%= _contactId %>" target="_blank">print</a>
	| <a href="GetVCard.ashx?ContactID=<%= _contactId %>">vCard</a>
</p>
<table>
<tr>
<td style="vertical-align:top">
	<uc:Comments ID="Comments1" runat="server" ShowAttachToProject="true" ShowProjectLinks="true" />
	<uc:Tasks ID="Tasks1" runat="server" ShowAttachToProject="true" ShowProjectLinks="true" />
	<uc:Files ID="Files1" runat="server" ShowProjectLinks="true" />
	<uc:Projects1 ID="Projects1" runat="server" />
</td>
<td style="vertical-align:top">
	<h3>Details</h3>
	<table>
		<tr id="trLeadStatus" runat="server"><td>Lead status:</td><td><asp:Label ID="lblLeadStatus" runat="server" /> <asp:LinkButton ID="btnConvert" runat="server" Text="convert to contact" OnClick="btnConvert_Click" /></td></tr>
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
		<tr><td></td><td><a id="linkMap" runat="server" target="_blank">map</a></td></tr>
		<asp:Repeater ID="rptCustomFields" runat="server">
			<ItemTemplate><tr><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("FieldName"))) %>:</td><td><%# HttpUtility.HtmlEncode(ShowCustomFieldValue(Eval("FieldID"), Eval("Type"), Eval("Value"))) %></td></tr></ItemTemplate>
		</asp:Repeater>
		<tr><td>Notes:</td><td><asp:Label ID="lblComments" runat="server" /></td></tr>
	</table>
</td>
</tr>
</table>
</asp:Content>

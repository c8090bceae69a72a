<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" Inherits="ZendeBex.CompanyView" CodeBehind="CompanyView.aspx.cs" %>
<%@ Import Namespace="ZendeBex.BusinessLayer" %>
<%@ Register Src="~/Comments.ascx" TagName="Comments" TagPrefix="uc" %>
<%@ Register Src="~/Tasks.ascx" TagName="Tasks" TagPrefix="uc" %>
<%@ Register Src="~/Files.ascx" TagName="Files" TagPrefix="uc" %>
<%@ Register Src="~/Projects1.ascx" TagName="Projects1" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="tabmenu2" runat="server">
	<ul>
		<li id="liComments" runat="server"><a href="CompanyView.aspx?CompanyID=<%= _companyId %>"><asp:Label ID="lblHistory" runat="server" Text="History" /></a></li>
		<li id="liTasks" runat="server"><a href="CompanyView.aspx?CompanyID=<%= _companyId %>&amp;Tasks=1"><asp:Label ID="lblTasks" runat="server" Text="Tasks" /></a></li>
		<li id="liContacts" runat="server"><a href="CompanyView.aspx?CompanyID=<%= _companyId %>&amp;Contacts=1"><asp:Label ID="lblContacts" runat="server" Text="Contacts" /></a></li>
		<li id="liFiles" runat="server"><a href="CompanyView.aspx?CompanyID=<%= _companyId %>&amp;Files=1"><asp:Label ID="lblFiles" runat="server" Text="Files" /></a></li>
		<li id="liProjects" runat="server"><a href="CompanyView.aspx?CompanyID=<%= _companyId %>&amp;Projects=1"><asp:Label ID="lblProjects" runat="server" Text="Projects" /></a></li>
	</ul>
</asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2><img src="<%= Company.GetCompanyImagePath(_companyId, Cmd) %>" alt="" width="48" /> <asp:Label ID="lblName" runat="server" /></h2>
<p>
	<a href="CompanyEdit.aspx?CompanyID=<%= _companyId %>">edit</a>
	| <a href="ContactEdit.aspx?CompanyID=<%= _companyId %>">add contact</a>
	| <a href="ProjectEdit.aspx?CompanyID=<%= _companyId %>">new project</a>
	| <a href="SendEmail.aspx?CompanyID=<%= _companyId %>">send email</a>
	| <a href="GetVCard.ashx?CompanyID=<%= _companyId %>">vCard</a>
</p>
<table>
<tr>
<td style="vertical-align:top">
	<uc:Comments ID="Comments1" runat="server" ShowAttachToProject="true" ShowContactLinks="true" ShowProjectLinks="true" />
	<uc:Tasks ID="Tasks1" runat="server" ShowAttachToProject="true" ShowContactLinks="true" ShowProjectLinks="true" />
	<uc:Files ID="Files1" runat="server" ShowContactLinks="true" ShowProjectLinks="true" />
	<uc:Projects1 ID="Projects1" runat="server" />
	<div id="divContacts" runat="server">
		<p><a href="ContactEdit.aspx?CompanyID=<%= _companyId %>">add contact</a></p>
		<asp:Repeater ID="rptContacts" runat="server">
			<HeaderTemplate><table class="grid"><tr><th>Name</th><th>Title</th><th>Email</th><th>Phone</th><th>Notes</th></tr></HeaderTemplate>
			<ItemTemplate>
				<tr>
					<td><a href="ContactView.aspx?ContactID=<%# Eval("ContactID") %>"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Name"))) %></a></td>
					<td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Title"))) %></td>
					<td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Email"))) %></td>
					<td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Phone"))) %></td>
					<td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Comments"))) %></td>
				</tr>
			</ItemTemplate>
			<FooterTemplate></table></FooterTemplate>
		</asp:Repeater>
	</div>
</td>
<td style="vertical-align:top">
	<h3><asp:Label ID="lblDetails" runat="server" Text="Details" /></h3>
	<table>
		<tr><td>Tags:</td><td><asp:Label ID="lblTags" runat="server" /></td></tr>
		<tr id="trHelpdesk" runat="server"><td>Help desk:</td><td><a id="lnkTickets" runat="server">tickets</a></td></tr>
		<tr><td>Assigned to:</td><td><a id="lnkAssignedTo" runat="server"></a></td></tr>
		<tr><td>Website:</td><td><a id="aWebsite" runat="server"></a></td></tr>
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

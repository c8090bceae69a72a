<%@ Page Title="Leads report" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="LeadsReport.aspx.cs" Inherits="ZendeBex.LeadsReport" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
	<ul>
		<li class="active2"><a href="LeadsReport.aspx">Leads by status</a></li>
		<li><a href="RevenueReport.aspx">Revenue</a></li>
	</ul>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2>Leads by status</h2>
	<table>
		<tr><th>Status</th><th>Leads</th></tr>
		<% foreach (dynamic row in _reportData) { %>
		<tr>
			<td><%= HttpUtility.HtmlEncode((string)row.LeadStatusDescription) %></td>
			<td><%= row.Count %></td>
		</tr>
		<% } %>
	</table>
</asp:Content>

<%@ Page Title="Revenue report" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="RevenueReport.cs" Inherits="ZendeBex.RevenueReport" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
	<ul>
		<li><a href="LeadsReport.aspx">Leads by status</a></li>
		<li class="active2"><a href="RevenueReport.aspx">Revenue</a></li>
	</ul>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2>Revenue from closed projects</h2>
	<h3>By company</h3>
	<table>
		<tr><th>Company</th><th>Projects</th><th>Revenue</th></tr>
		<% foreach (dynamic row in _companiesReport) { %>
		<tr>
			<td><%= HttpUtility.HtmlEncode((string)row.Name) %></td>
			<td><%= row.ProjectNum %></td>
			<td><%= string.Format("{0:#,##0.##}", (object)row.Reveue) %></td>
		</tr>
		<% } %>
	</table>
	<h3>By contact</h3>
	<table>
		<tr><th>Contact</th><th>Projects</th><th>Revenue</th></tr>
		<% foreach (dynamic row in _contactsReport) { %>
		<tr>
			<td><%= HttpUtility.HtmlEncode((string)row.FirstName + " " + (string)row.LastName) %></td>
			<td><%= row.ProjectNum %></td>
			<td><%= string.Format("{0:#,##0.##}", (object)row.Reveue) %></td>
		</tr>
		<% } %>
	</table>
</asp:Content>

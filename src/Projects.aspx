<%@ Page Title="Projects" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="Projects.aspx.cs" Inherits="ZendeBex.Projects" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><%= _showClosed ? "Closed projects" : "Open projects" %></h2>
	<p>
		<a href="ProjectEdit.aspx">new project</a> |
		<a href="Projects.aspx">open projects</a> |
		<a href="Projects.aspx?Closed=1">closed projects</a> |
		<a id="lnkAssignedToMe" runat="server">assigned to me</a>
		<a id="lnkShowAll" runat="server" href="Projects.aspx">show all</a>
	</p>
	<table>
		<tr>
			<td valign="top">
				<asp:Repeater ID="rptProjects" runat="server">
					<HeaderTemplate>
						<table>
							<tr><th>Name</th><th>Latest note</th><th>Assigned to</th></tr>
					</HeaderTemplate>
					<ItemTemplate>
							<tr>
								<td><a href="ProjectView.aspx?ProjectID=<%# Eval("ProjectID") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></a></td>
								<td><%# HttpUtility.HtmlEncode(Eval("LatestNote")) %> <span class="grey"><%# Eval("LatestNoteDate", "{0:d}") %></span></td>
								<td><a href="ViewUser.aspx?UserID=<%# Eval("UserID") %>"><%# HttpUtility.HtmlEncode(Eval("AssigneeUsername")) %></a></td>
							</tr>
					</ItemTemplate>
					<FooterTemplate>
						</table>
					</FooterTemplate>
				</asp:Repeater>
				<span id="spanNoProjects" runat="server">No projects.</span>
			</td>
			<td valign="top">
				<h3>Tags</h3>
				<div id="tdTags" runat="server"></div>
			</td>
		</tr>
	</table>
</asp:Content>

<%@ Page Title="Users" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="AdminUsers.aspx.cs" Inherits="ZendeBex.AdminUsers" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><a href="Admin.aspx">Administration</a> &gt; <asp:Label ID="lblUsers" runat="server" Text="Users" /></h2>
	<p><a href="AdminCreateUser.aspx"><asp:Label ID="lblAdd" runat="server" Text="Add a user" /></a></p>
	<asp:DataGrid ID="gridUsers" runat="server" AutoGenerateColumns="false" CssClass="sortable" UseAccessibleHeader="true">
		<Columns>
			<asp:TemplateColumn HeaderText="Username">
				<ItemTemplate><a href="AdminEditUser.aspx?UserID=<%# Eval("UserID") %>"><%# HttpUtility.HtmlEncode(Eval("UserName")) %></a></ItemTemplate>
			</asp:TemplateColumn>
			<asp:TemplateColumn HeaderText="Email">
				<ItemTemplate><%# HttpUtility.HtmlEncode(Eval("Email")) %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:TemplateColumn HeaderText="Name">
				<ItemTemplate><%# HttpUtility.HtmlEncode(Eval("FirstName") + " " + Eval("LastName")) %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:TemplateColumn HeaderText="Admin">
				<ItemTemplate><%# Convert.ToBoolean(Eval("IsAdministrator")) ? "yes" : "" %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:TemplateColumn HeaderText="Disabled">
				<ItemTemplate><%# Convert.ToBoolean(Eval("Disabled")) ? "yes" : "" %></ItemTemplate>
			</asp:TemplateColumn>
			<asp:BoundColumn HeaderText="Last seen" DataField="LastSeen" />
		</Columns>
	</asp:DataGrid>
	<h3>Import users from CSV</h3>
	<p>One user a line, no header: first name, last name, email, username, password.</p>
	<asp:FileUpload ID="csvFile" runat="server" />
	<asp:Button ID="btnUpload" runat="server" Text="Import" OnClick="btnUpload_Click" />
</asp:Content>

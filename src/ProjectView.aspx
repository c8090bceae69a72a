<%@ Page Title="Project" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="ProjectView.cs" Inherits="ZendeBex.ProjectView" %>
<%@ Register Src="~/Comments.ascx" TagName="Comments" TagPrefix="uc" %>
<%@ Register Src="~/Tasks.ascx" TagName="Tasks" TagPrefix="uc" %>
<%@ Register Src="~/Files.ascx" TagName="Files" TagPrefix="uc" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
	<ul>
		<li id="liComments" runat="server"><a href="ProjectView.aspx?ProjectID=<%= _projectId %>"><asp:Label ID="lblHistory" runat="server" Text="Notes" /></a></li>
		<li id="liTasks" runat="server"><a href="ProjectView.aspx?ProjectID=<%= _projectId %>&amp;Tasks=1"><asp:Label ID="lblTasks" runat="server" Text="Tasks" /></a></li>
		<li id="liFiles" runat="server"><a href="ProjectView.aspx?ProjectID=<%= _projectId %>&amp;Files=1"><asp:Label ID="lblFiles" runat="server" Text="Files" /></a></li>
	</ul>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><asp:Label ID="lblName" runat="server" /></h2>
	<p>
		<a href="ProjectEdit.aspx?ProjectID=<%= _projectId %>">edit</a> |
		<a href="ProjectPrint.aspx?ProjectID=<%= _projectId %>" target="_blank">print</a>
	</p>
	<table>
		<tr>
			<td valign="top">
				<uc:Comments ID="Comments1" runat="server" ShowAttachToContactOrCompany="true" ShowContactLinks="true" ShowCompanyLinks="true" />
				<uc:Tasks ID="Tasks1" runat="server" ShowAttachToContactOrCompany="true" ShowContactLinks="true" ShowCompanyLinks="true" />
				<uc:Files ID="Files1" runat="server" ShowContactLinks="true" ShowCompanyLinks="true" />
			</td>
			<td valign="top">
				<h3><asp:Label ID="lblDetails" runat="server" Text="Details" /></h3>
				<table>
					<tr><td>Name:</td><td><asp:Label ID="lblName2" runat="server" /></td></tr>
					<tr><td>Status:</td><td><asp:Label ID="lblStatus" runat="server" /></td></tr>
					<tr><td>Value:</td><td><asp:Label ID="lblValue" runat="server" /></td></tr>
					<tr><td>Assigned to:</td><td><a id="lnkAssignedTo" runat="server"></a></td></tr>
					<tr><td>Tags:</td><td><asp:Label ID="lblTags" runat="server" /></td></tr>
					<asp:Repeater ID="rptCustomFields" runat="server">
						<ItemTemplate>
							<tr>
								<td><%# HttpUtility.HtmlEncode(Eval("FieldName")) %>:</td>
								<td><%# HttpUtility.HtmlEncode(ShowCustomFieldValue(Eval("FieldID"), Eval("Type"), Eval("Value"))) %></td>
							</tr>
						</ItemTemplate>
					</asp:Repeater>
				</table>
				<asp:UpdatePanel ID="PanelProjectMembers" runat="server">
					<ContentTemplate>
						<h3>Companies</h3>
						<asp:Repeater ID="rptCompanies" runat="server" OnItemCommand="rptCompanies_ItemCommand">
							<ItemTemplate>
								<div>
									<img src="<%# GetCompanyAvatarImagePath(Eval("CompanyID")) %>" alt="" width="20" height="20" />
									<a href="CompanyView.aspx?CompanyID=<%# Eval("CompanyID") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></a>
									<asp:LinkButton ID="btnRemoveCompany" runat="server" CommandName="delete" CommandArgument='<%# Eval("CompanyID") %>' Text="remove" OnClientClick="return confirm('Remove this company from the project?');" />
								</div>
							</ItemTemplate>
						</asp:Repeater>
						<h3>Contacts</h3>
						<asp:Repeater ID="rptContacts" runat="server" OnItemCommand="rptContacts_ItemCommand">
							<ItemTemplate>
								<div>
									<img src="<%# GetContactAvatarImagePath(Eval("ContactID")) %>" alt="" width="20" height="20" />
									<a href="ContactView.aspx?ContactID=<%# Eval("ContactID") %>"><%# HttpUtility.HtmlEncode(Eval("FirstName") + " " + Eval("LastName")) %></a>
									<asp:LinkButton ID="btnRemoveContact" runat="server" CommandName="delete" CommandArgument='<%# Eval("ContactID") %>' Text="remove" OnClientClick="return confirm('Remove this contact from the project?');" />
								</div>
							</ItemTemplate>
						</asp:Repeater>
						<p>
							Add a company or contact:<br />
							<asp:TextBox ID="tbAddNew" runat="server" Text="type for suggestions" onfocus="if(this.value=='type for suggestions')this.value='';" />
							<input type="hidden" name="inputAddCompany" id="inputAddCompany" />
							<input type="hidden" name="inputAddContact" id="inputAddContact" />
							<asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
						</p>
					</ContentTemplate>
				</asp:UpdatePanel>
			</td>
		</tr>
	</table>
	<script type="text/javascript">
		Sys.Application.add_load(function () {
			$("#<%= tbAddNew.ClientID %>").autocomplete({
				source: "ajaxsearchautocomplete.ashx",
				minLength: 1,
				select: function (event, ui) {
					$("#inputAddCompany").val(ui.item.type == "company" ? ui.item.id : "");
					$("#inputAddContact").val(ui.item.type == "contact" ? ui.item.id : "");
				}
			});
		});
	</script>
</asp:Content>

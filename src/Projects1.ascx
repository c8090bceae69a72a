<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="Projects1.ascx.cs" Inherits="ZendeBex.Projects1" %>
<asp:UpdatePanel ID="updProjects" runat="server">
	<ContentTemplate>
		<asp:Repeater ID="rptProjects" runat="server">
			<HeaderTemplate><table class="projects"><tr><th>Project</th><th>Value</th></tr></HeaderTemplate>
			<ItemTemplate>
				<tr>
					<td><a href="ProjectView.aspx?ProjectID=<%# Eval("ProjectID") %>"><%# HttpUtility.HtmlEncode(Eval("Name").ToString()) %></a></td>
					<td><%# Eval("Value", "{0:0.00}") %></td>
				</tr>
			</ItemTemplate>
			<FooterTemplate><tr><th>Total</th><th><%# TotalValue.ToString("0.00") %></th></tr></table></FooterTemplate>
		</asp:Repeater>
		<p class="addform">
			add to a project: <asp:TextBox ID="tbAddNew" runat="server" Text="type for suggestions" onfocus="if (this.value == 'type for suggestions') this.value = '';" />
			<input type="hidden" name="inputAddProject" id="inputAddProject" />
			<asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
			| <a href="ProjectEdit.aspx?<%= EntityType == ZendeBex.BusinessLayer.EntityType.Contact ? "ContactID" : "CompanyID" %>=<%= EntityId %>">new project</a>
		</p>
	</ContentTemplate>
</asp:UpdatePanel>
<script type="text/javascript">
	Sys.Application.add_load(function () {
		$("#<%= tbAddNew.ClientID %>").autocomplete({
			source: "ajaxprojectsautocomplete.ashx",
			minLength: 1,
			select: function (event, ui) { $("#inputAddProject").val(ui.item.id); }
		});
	});
</script>

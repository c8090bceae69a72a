<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" Inherits="ZendeBex.Companies" CodeBehind="Companies.aspx.cs" Title="Companies" %>
<%@ Import Namespace="System.Data" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2>Companies</h2>
<p>
	<a href="CompanyEdit.aspx"><asp:Label ID="lnkNewCompany" runat="server" Text="New company" /></a>
	<% if (IsAdmin) { %>
	| <a href="CompanyImportCSV.aspx"><asp:Label ID="lnkImport" runat="server" Text="Import from CSV" /></a>
	| <a href="Companies.aspx?CSV=1&amp;<%= HttpUtility.HtmlAttributeEncode(Request.QueryString.ToString()) %>"><asp:Label ID="lblExport" runat="server" Text="Export to CSV" /></a>
	<% } %>
</p>

<div>
	<asp:Label ID="lblTags" runat="server" Text="Tags:" />
	<div id="tdTags" runat="server"><span id="spanNoTags" runat="server">no tags yet</span></div>
	<a id="lnkShowAll" runat="server" href="Companies.aspx">show all</a>
	<a id="lnkAssignedToMe" runat="server">assigned to me</a>
</div>

<fieldset>
	<legend>Columns</legend>
	<asp:CheckBox ID="cbShowEmailColumn" runat="server" Text="Email" />
	<asp:CheckBox ID="cbShowPhoneColumn" runat="server" Text="Phone" />
	<asp:CheckBox ID="cbShowFaxColumn" runat="server" Text="Fax" />
	<asp:CheckBox ID="cbShowAddrColumn" runat="server" Text="Address" />
	<asp:CheckBox ID="cbShowCityColumn" runat="server" Text="City" />
	<asp:CheckBox ID="cbShowStateColumn" runat="server" Text="State/Region" />
	<asp:CheckBox ID="cbShowCountryColumn" runat="server" Text="Country" />
	<asp:CheckBox ID="cbShowLastNoteColumn" runat="server" Text="Last note" />
	<asp:CheckBox ID="cbShowAssigneeColumn" runat="server" Text="Assigned to" />
	<asp:Repeater ID="rptShowCustomFields" runat="server">
		<ItemTemplate>
			<label><input type="checkbox" name="showCustomFields<%# Eval("FieldID") %>" value="1" <%# CurrUserColsSettings.CustomFieldsToShowInCompanies.Contains(Convert.ToInt32(Eval("FieldID"))) ? "checked=\"checked\"" : "" %> /><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("FieldName"))) %></label>
		</ItemTemplate>
	</asp:Repeater>
	<asp:Button ID="btnSaveColumns" runat="server" Text="Save columns" OnClick="btnSaveColumns_Click" />
</fieldset>

<asp:Repeater ID="rptCompanies" runat="server">
	<HeaderTemplate>
		<table class="grid">
		<tr>
			<th></th>
			<th></th>
			<th><a href="?sort=<%# Request.QueryString["sort"] == "Name" ? "-" : "" %>Name">Name</a></th>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowEmailColumn %>"><th><a href="?sort=<%# Request.QueryString["sort"] == "Email" ? "-" : "" %>Email">Email</a></th></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowPhoneColumn %>"><th><a href="?sort=<%# Request.QueryString["sort"] == "Phone" ? "-" : "" %>Phone">Phone</a></th></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowFaxColumn %>"><th><a href="?sort=<%# Request.QueryString["sort"] == "Fax" ? "-" : "" %>Fax">Fax</a></th></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowAddressColumn %>"><th><a href="?sort=<%# Request.QueryString["sort"] == "Address" ? "-" : "" %>Address">Address</a></th></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowCityColumn %>"><th><a href="?sort=<%# Request.QueryString["sort"] == "City" ? "-" : "" %>City">City</a></th></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowStateColumn %>"><th><a href="?sort=<%# Request.QueryString["sort"] == "StateRegion" ? "-" : "" %>StateRegion">State/Region</a></th></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowCountryColumn %>"><th><a href="?sort=<%# Request.QueryString["sort"] == "Country" ? "-" : "" %>Country">Country</a></th></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowLastNoteColumn %>"><th><a href="?sort=<%# Request.QueryString["sort"] == "LatestNoteDate" ? "-" : "" %>LatestNoteDate">Last note</a></th></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowAssigneeColumn %>"><th><a href="?sort=<%# Request.QueryString["sort"] == "AssigneeUsername" ? "-" : "" %>AssigneeUsername">Assigned to</a></th></asp:PlaceHolder>
			<%# string.Concat(CustomFieldsShown.ConvertAll(f => "<th>" + HttpUtility.HtmlEncode(f) + "</th>")) %>
		</tr>
	</HeaderTemplate>
	<ItemTemplate>
		<tr>
			<td><input type="checkbox" name="cbDel<%# Eval("CompanyID") %>" value="1" /></td>
			<td><img src="<%# GetAvatarImagePath(Eval("CompanyID")) %>" alt="" width="24" /></td>
			<td><a href="CompanyView.aspx?CompanyID=<%# Eval("CompanyID") %>"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Name"))) %></a></td>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowEmailColumn %>"><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Email"))) %></td></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowPhoneColumn %>"><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Phone"))) %></td></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowFaxColumn %>"><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Fax"))) %></td></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowAddressColumn %>"><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Address"))) %></td></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowCityColumn %>"><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("City"))) %></td></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowStateColumn %>"><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("StateRegion"))) %></td></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowCountryColumn %>"><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Country"))) %></td></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowLastNoteColumn %>"><td><span class="grey"><%# Eval("LatestNoteDate", "{0:d}") %></span> <%# HttpUtility.HtmlEncode(Convert.ToString(Eval("LatestNote"))) %></td></asp:PlaceHolder>
			<asp:PlaceHolder runat="server" Visible="<%# CurrUserColsSettings.ShowAssigneeColumn %>"><td><a href="ViewUser.aspx?UserID=<%# Eval("UserID") %>"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("AssigneeUsername"))) %></a></td></asp:PlaceHolder>
			<%# string.Concat(CustomFieldsShown.ConvertAll(f => "<td>" + HttpUtility.HtmlEncode(Convert.ToString(((DataRowView)Container.DataItem)[f.Trim()])) + "</td>")) %>
		</tr>
	</ItemTemplate>
	<FooterTemplate>
		</table>
	</FooterTemplate>
</asp:Repeater>
<span id="spanNoCompanies" runat="server">No companies found.</span>
<p><%= _pagerString %></p>
<asp:Button ID="btnDel" runat="server" Text="Delete selected" OnClick="btnDel_Click" OnClientClick="return confirm('Delete the selected companies?');" />
</asp:Content>

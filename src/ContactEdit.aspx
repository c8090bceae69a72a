<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" Inherits="ZendeBex.ContactEdit" CodeBehind="ContactEdit.aspx.cs" Title="Contact" %>
<%@ Import Namespace="ZendeBex.BusinessLayer" %>
<%@ Register Src="~/TagsTextBox.ascx" TagName="TagsTextBox" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2><%= _contactId == 0 ? "New" : "Edit" %> <%= cbIsLead.Checked ? "lead" : "contact" %></h2>
<table>
	<tr><td>First name:</td><td><asp:TextBox ID="tbFirstName" runat="server" />
		<asp:RequiredFieldValidator ID="rqvFirstName" runat="server" ControlToValidate="tbFirstName" ErrorMessage="required" Display="Dynamic" /></td></tr>
	<tr><td>Last name:</td><td><asp:TextBox ID="tbLastName" runat="server" /> <span id="spanSimilar"></span></td></tr>
	<tr><td>Title:</td><td><asp:TextBox ID="tbTitle" runat="server" /></td></tr>
	<tr><td>Company:</td><td><asp:DropDownList ID="ddlCompany" runat="server" /></td></tr>
	<tr><td>Lead:</td><td><asp:CheckBox ID="cbIsLead" runat="server" Text="this is a lead" /></td></tr>
	<tr id="trLeadStatus" runat="server"><td>Lead status:</td><td><asp:DropDownList ID="ddlLeadStatus" runat="server" /></td></tr>
	<tr><td>Tags:</td><td><uc:TagsTextBox ID="tbTags" runat="server" /> comma separated</td></tr>
	<tr><td>Assigned to:</td><td><asp:DropDownList ID="ddlAssignTo" runat="server" /></td></tr>
	<tr><td>Email:</td><td><asp:TextBox ID="tbEmail" runat="server" /></td></tr>
	<tr><td>Phone:</td><td><asp:TextBox ID="tbPhone" runat="server" /></td></tr>
	<tr><td>Mobile:</td><td><asp:TextBox ID="tbMobilePhone" runat="server" /></td></tr>
	<tr><td>Fax:</td><td><asp:TextBox ID="tbFax" runat="server" /></td></tr>
	<tr><td>Address:</td><td><asp:TextBox ID="tbAddress1" runat="server" /><br /><asp:TextBox ID="tbAddress2" runat="server" /></td></tr>
	<tr><td>City:</td><td><asp:TextBox ID="tbCity" runat="server" /></td></tr>
	<tr><td>State/Region:</td><td><asp:TextBox ID="tbStateRegion" runat="server" /></td></tr>
	<tr><td>Country:</td><td><asp:TextBox ID="tbCountry" runat="server" /></td></tr>
	<tr><td>Postal code:</td><td><asp:TextBox ID="tbPostalCode" runat="server" /></td></tr>
	<tr><td>Notes:</td><td><asp:TextBox ID="tbComments" runat="server" TextMode="MultiLine" Rows="5" Columns="40" /></td></tr>
	<asp:Repeater ID="rptCustomFields" runat="server">
		<ItemTemplate><tr><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("FieldName"))) %><%# Convert.ToBoolean(Eval("Mandatory")) ? "*" : "" %>:</td><td><%# RenderCustomFieldInput(Eval("Type"), Eval("FieldID"), Eval("Value")) %></td></tr></ItemTemplate>
	</asp:Repeater>
	<tr><td></td><td><asp:Button ID="btnSubmit" runat="server" Text="Save" OnClick="btnSubmit_Click" /></td></tr>
</table>

<table id="tblImage" runat="server">
	<tr><td><img src="<%= Contact.GetContactImagePath(_contactId, Cmd) %>" alt="" /></td>
		<td>Photo (25 KB max): <asp:FileUpload ID="fileImage" runat="server" />
		<asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" CausesValidation="false" /></td></tr>
</table>

<% if (_contactId == 0) { %>
<script type="text/javascript">
$(function () {
	var first = $("#<%= tbFirstName.ClientID %>"), last = $("#<%= tbLastName.ClientID %>");
	first.add(last).change(function () {
		var q = $.trim(first.val() + " " + last.val());
		$("#spanSimilar").html("");
		if (q == "")
			return;
		$.getJSON("ajaxsearchsimilarcontacts.ashx", { q: q }, function (data) {
			var links = $.map(data, function (c) {
				return "<a href='ContactView.aspx?ContactID=" + c.id + "'>" + $("<span/>").text(c.FirstName + " " + c.LastName).html() + "</a>";
			});
			if (links.length > 0)
				$("#spanSimilar").html("similar names exist: " + links.join(", "));
		});
	});
});
</script>
<% } %>
</asp:Content>

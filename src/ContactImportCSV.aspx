<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" Inherits="ZendeBex.ContactImportCSV" CodeBehind="ContactImportCSV.aspx.cs" Title="Import contacts" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2><asp:Label ID="lblTitle" runat="server" Text="Import from CSV" /> (<%= Request.QueryString["Leads"] == "1" ? "leads" : "contacts" %>)</h2>
<p>A CSV file without a header row, one entry per line, with the columns of the CSV export:<br />
First name, Last name, Title, Email, Phone, Fax, Mobile phone, Address 1, Address 2, City, State/Region, Country, Postal code, Notes, Company name, Tags (comma separated).<br />
A company name that matches an existing company links the entry to it.</p>
<p><asp:FileUpload ID="uploadCSV" runat="server" /> <asp:Button ID="btnImport" runat="server" Text="Import" OnClick="btnImport_Click" /></p>
<p><a href="Contacts.aspx<%= Request.QueryString["Leads"] == "1" ? "?Leads=1" : "" %>">back to the list</a></p>
</asp:Content>

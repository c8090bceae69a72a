<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" Inherits="ZendeBex.CompanyImportCSV" CodeBehind="CompanyImportCSV.aspx.cs" Title="Import companies" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2><asp:Label ID="lblTitle" runat="server" Text="Import companies from CSV" /></h2>
<p>A CSV file without a header row, one company per line, with the columns of the CSV export:<br />
Name, Email, Website, Phone, Fax, Mobile phone, Address 1, Address 2, City, State/Region, Country, Postal code, Notes, Tags (comma separated).<br />
Companies whose name is already taken are skipped.</p>
<p><asp:FileUpload ID="uploadCSV" runat="server" /> <asp:Button ID="btnImport" runat="server" Text="Import" OnClick="btnImport_Click" /></p>
<p><a href="Companies.aspx">back to companies</a></p>
</asp:Content>

<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="TagsTextBox.ascx.cs" Inherits="ZendeBex.TagsTextBox" %>
<asp:TextBox ID="tbTags" runat="server" Columns="50" />

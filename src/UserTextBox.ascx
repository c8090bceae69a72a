<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="UserTextBox.ascx.cs" Inherits="ZendeBex.UserTextBox" %>
<asp:TextBox ID="tbUserName" runat="server" /><asp:HiddenField ID="hiddenUserId" runat="server" />

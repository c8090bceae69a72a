<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Logout.aspx.cs" Inherits="ZendeBex.Logout" %>
<!DOCTYPE html>
<html>
<head><title>Logout</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>

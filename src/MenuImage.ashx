<%@ WebHandler Language="C#" CodeBehind="MenuImage.ashx.cs" Class="ZendeBex.MenuImage" %>

<%@ WebHandler Language="C#" CodeBehind="GetVCard.ashx.cs" Class="ZendeBex.GetVCard" %>

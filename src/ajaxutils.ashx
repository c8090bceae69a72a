<%@ WebHandler Language="C#" CodeBehind="ajaxutils.ashx.cs" Class="ZendeBex.ajaxutils" %>

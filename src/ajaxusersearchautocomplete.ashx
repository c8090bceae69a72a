<%@ WebHandler Language="C#" CodeBehind="ajaxusersearchautocomplete.ashx.cs" Class="ZendeBex.ajaxusersearchautocomplete" %>

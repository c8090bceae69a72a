<%@ WebHandler Language="C#" CodeBehind="ajaxsearchautocomplete.ashx.cs" Class="ZendeBex.ajaxsearchautocomplete" %>

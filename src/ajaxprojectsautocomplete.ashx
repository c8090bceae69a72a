<%@ WebHandler Language="C#" CodeBehind="ajaxprojectsautocomplete.ashx.cs" Class="ZendeBex.ajaxprojectsautocomplete" %>

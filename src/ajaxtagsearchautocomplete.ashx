<%@ WebHandler Language="C#" CodeBehind="ajaxtagsearchautocomplete.ashx.cs" Class="ZendeBex.ajaxtagsearchautocomplete" %>

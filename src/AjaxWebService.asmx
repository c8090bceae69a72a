<%@ WebService Language="C#" CodeBehind="AjaxWebService.asmx.cs" Class="ZendeBex.AjaxWebService" %>

<%@ WebService Language="C#" CodeBehind="webservice.cs" Class="ZendeBex.webservice" %>

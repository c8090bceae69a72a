<%@ WebHandler Language="C#" CodeBehind="ajaxsearchsimilarcontacts.cs" Class="ZendeBex.ajaxsearchsimilarcontacts" %>

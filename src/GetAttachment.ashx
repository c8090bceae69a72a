<%@ WebHandler Language="C#" CodeBehind="GetAttachment.ashx.cs" Class="ZendeBex.GetAttachment" %>

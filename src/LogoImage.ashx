<%@ WebHandler Language="C#" CodeBehind="LogoImage.ashx.cs" Class="ZendeBex.LogoImage" %>

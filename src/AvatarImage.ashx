<%@ WebHandler Language="C#" CodeBehind="AvatarImage.ashx.cs" Class="ZendeBex.AvatarImage" %>

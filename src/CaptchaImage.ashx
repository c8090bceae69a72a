<%@ WebHandler Language="C#" CodeBehind="CaptchaImage.ashx.cs" Class="ZendeBex.CaptchaImage" %>

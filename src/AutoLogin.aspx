<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AutoLogin.aspx.cs" Inherits="ZendeBex.AutoLogin" %>

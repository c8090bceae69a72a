<%@ Application Language="C#" Inherits="ZendeBex.Global" %>

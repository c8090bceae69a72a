<%@ WebHandler Language="C#" CodeBehind="GetICalendarTask.ashx.cs" Class="ZendeBex.GetICalendarTask" %>

<%@ WebService Language="C#" CodeBehind="Irsaliye.asmx.cs" Class="Services.Irsaliye" %>

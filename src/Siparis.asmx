<%@ WebService Language="C#" CodeBehind="Siparis.asmx.cs" Class="Services.Siparis" %>

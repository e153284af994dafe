<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.GetUser" AutoEventWireup="false" %>

<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.ItemsAdminAction" AutoEventWireup="false" %>

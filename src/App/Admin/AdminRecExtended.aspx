<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.AdminRecExtended" AutoEventWireup="false" %>

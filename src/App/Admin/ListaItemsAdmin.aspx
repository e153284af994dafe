<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.ListaItemsAdmin" AutoEventWireup="false" %>

<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.Encrypt" AutoEventWireup="false" %>

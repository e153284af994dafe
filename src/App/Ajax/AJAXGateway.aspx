<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.Ajax.AJAXGateway" %>

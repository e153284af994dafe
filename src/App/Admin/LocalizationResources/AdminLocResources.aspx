<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.LocalizationResources.AdminLocResources" AutoEventWireup="false" %>

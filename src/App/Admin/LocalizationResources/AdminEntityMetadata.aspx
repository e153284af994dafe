<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.LocalizationResources.AdminEntityMetadata" AutoEventWireup="false" %>

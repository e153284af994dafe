<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.LocalizationResources.AdminMetadata" AutoEventWireup="false" %>

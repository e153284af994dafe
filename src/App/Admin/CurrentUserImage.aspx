<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.CurrentUserImage" AutoEventWireup="false" %>

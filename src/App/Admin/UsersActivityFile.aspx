<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.UsersActivityFile" AutoEventWireup="false" %>

<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.AlarmsTaskEditor" AutoEventWireup="false" %>

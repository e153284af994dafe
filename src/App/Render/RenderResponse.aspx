<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.Render.RenderResponse" %>

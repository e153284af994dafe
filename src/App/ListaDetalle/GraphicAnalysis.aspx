<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.ListaDetalle.GraphicAnalysis" %>

<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.ListaDetalle.Forms.FavoritesSearch" %>

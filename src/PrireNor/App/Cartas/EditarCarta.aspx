<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrireNor.App.Cartas.EditarCarta" %>

<%@ Page Language="C#" Inherits="PrivaTo.App.Inicio.Inicio" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Inicio</title></head>
<body>
<h1><wf:CLabel id="CLabel1" runat="server" /></h1>
<ul class="inicio">
  <li><wf:CLabel id="CLabel2" runat="server" /></li>
  <li><wf:CLabel id="CLabel3" runat="server" /></li>
  <li><wf:CLabel id="CLabel4" runat="server" /></li>
  <li><wf:CLabel id="CLabel5" runat="server" /></li>
  <li><wf:CLabel id="CLabel6" runat="server" /></li>
  <li><wf:CLabel id="CLabel7" runat="server" /></li>
</ul>
</body>
</html>

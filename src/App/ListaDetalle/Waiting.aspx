<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.ListaDetalle.Waiting" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Waiting</title></head>
<body>
<p>Creating the case, please wait.</p>
<p>
  <wf:CLabel ID="lblProcessName" runat="server"></wf:CLabel>
  <wf:CLabel ID="lblRadNumberName" runat="server"></wf:CLabel>
</p>
</body>
</html>

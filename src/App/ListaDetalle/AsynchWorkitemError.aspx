<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.ListaDetalle.AsynchWorkitemError" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>AsynchWorkitemError</title></head>
<body>
<p>
  <wf:CLabel ID="CLabel1" runat="server"></wf:CLabel>
</p>
</body>
</html>

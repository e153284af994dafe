<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.Licenses" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Licenses</title></head>
<body>
<form id="form1" runat="server">
  <span id="SpanHeader" runat="server"></span>
  <p class="license"><wf:CLabel id="CLabel2" runat="server" /></p>
  <p><wf:CButton id="btnBuy" runat="server" /></p>
</form>
</body>
</html>

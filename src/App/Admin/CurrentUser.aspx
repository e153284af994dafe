<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.CurrentUser" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>CurrentUser</title></head>
<body>
<form id="Form1" runat="server">
  <h2><wf:CLabel id="Clabel1" runat="server" /></h2>
  <p class="captions"><wf:CLabel id="Clabel12" runat="server" /> | <wf:CLabel id="Clabel2" runat="server" /> | <wf:CLabel id="Clabel3" runat="server" /></p>
</form>
</body>
</html>

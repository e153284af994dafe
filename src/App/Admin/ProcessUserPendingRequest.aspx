<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.ProcessUserPendingRequest" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>ProcessUserPendingRequest</title></head>
<body>
<form id="Form1" runat="server">
  <h2><wf:CLabel id="lblHeader" runat="server" /></h2>
  <p><wf:CLabel id="lblUsername" runat="server" /></p>
  <p><wf:CLabel id="lblDomain" runat="server" /></p>
  <p><wf:CLabel id="lblEmail" runat="server" /></p>
  <p><wf:CLabel id="lblLocked" runat="server" /> <wf:CLabel id="lblEnabled" runat="server" /> <wf:CLabel id="lblExpired" runat="server" /></p>
  <p><wf:CLabel id="lblPassword" runat="server" /></p>
</form>
</body>
</html>

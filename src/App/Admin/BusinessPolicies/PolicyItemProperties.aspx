<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.PolicyItemProperties" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>PolicyItemProperties</title></head>
<body>
<ul class="properties">
  <li><wf:CLabel id="lblName" runat="server" /></li>
  <li><wf:CLabel id="lblDisplayName" runat="server" /></li>
  <li><wf:CLabel id="lblDescription" runat="server" /></li>
  <li><wf:CLabel id="lblPriority" runat="server" /></li>
  <li><wf:CLabel id="lblEnabled" runat="server" /></li>
  <li><wf:CLabel id="lblEnabledFrom" runat="server" /></li>
  <li><wf:CLabel id="lblEnabledTo" runat="server" /></li>
</ul>
</body>
</html>

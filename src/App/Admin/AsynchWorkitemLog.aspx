<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.AsynchWorkitemLog" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>AsynchWorkitemLog</title></head>
<body>
<form id="Default" runat="server">
  <p><wf:CLabel id="lblRadNumberName" runat="server" /></p>
  <p><wf:CLabel id="lblProcessName" runat="server" /></p>
  <p><wf:CLabel id="lblTaskName" runat="server" /></p>
</form>
</body>
</html>

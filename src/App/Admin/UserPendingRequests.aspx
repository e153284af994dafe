<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.UserPendingRequests" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>UserPendingRequests</title></head>
<body>
<form id="Form1" runat="server">
  <h2><wf:CLabel id="lblHeader" runat="server" /></h2>
</form>
</body>
</html>

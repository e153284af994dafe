<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.ListUsers" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>ListUsers</title></head>
<body>
<form id="Form1" runat="server">
  <h2><wf:CLabel id="CLabel3" runat="server" Text="Users" /></h2>
</form>
</body>
</html>

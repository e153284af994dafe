<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.User" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>User</title></head>
<body>
<form id="Form1" runat="server">
  <h2><wf:CLabel id="Clabel1" runat="server" Text="User" /></h2>
  <p><wf:CLabel id="Clabel2" runat="server" Text="The user's data" /></p>
</form>
</body>
</html>

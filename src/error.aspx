<%@ Page Language="C#" Inherits="PrivaTo.Error" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Error</title></head>
<body>
<form id="error" runat="server">
  <asp:Image id="img1" runat="server" ImageUrl="~/img/error.png" AlternateText="Error" />
  <h2><wf:CLabel id="CLabel2" runat="server" /></h2>
  <p><wf:CLabel id="CLabel3" runat="server" /></p>
  <p><wf:CLabel id="CLabel4" runat="server" /></p>
  <p><a href="_default.aspx"><wf:CLabel id="CLabel5" runat="server" /></a></p>
</form>
</body>
</html>

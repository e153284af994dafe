<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.WUser" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>WUser</title></head>
<body>
<form id="form1" runat="server">
  <h2><wf:CLabel id="Clabel1" runat="server" /></h2>
  <p><wf:CButton id="btnNext" runat="server" /></p>
</form>
</body>
</html>

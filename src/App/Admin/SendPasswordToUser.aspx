<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.SendPasswordToUser" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>SendPasswordToUser</title></head>
<body>
<form id="frm" runat="server">
  <p><wf:CLabel id="lblTo" runat="server" /></p>
  <p><wf:CLabel id="lblSubject" runat="server" /></p>
  <p><wf:CLabel id="lblBody" runat="server" /></p>
</form>
</body>
</html>

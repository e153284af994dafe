<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.ProfilesAdminListUser" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>ProfilesAdminListUser</title></head>
<body>
<form id="frm" runat="server">
  <h2><wf:CLabel id="CTitle" runat="server" /></h2>
  <p><wf:CLabel id="lblHelp" runat="server" /></p>
</form>
</body>
</html>

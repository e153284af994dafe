<%@ Page Language="C#" Inherits="PrivaTo.ECMSimpleError" AutoEventWireup="true" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>ECMSimpleError</title></head>
<body>
<form id="form1" runat="server">
  <asp:Image id="img1" runat="server" ImageUrl="~/img/error.png" AlternateText="Error" />
  <wf:CLabel id="lblMessage" runat="server" />
</form>
</body>
</html>

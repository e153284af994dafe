<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.AsynchDisabledWorkitems" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>AsynchDisabledWorkitems</title></head>
<body>
<form id="Default" runat="server">
  <span id="SpanHeader" runat="server"></span>
</form>
</body>
</html>

<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.Entity" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Entity</title></head>
<body>
<span id="SpanHeader" runat="server"></span>
<span id="SpanEntity" runat="server"></span>
</body>
</html>

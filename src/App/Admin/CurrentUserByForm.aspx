<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.CurrentUserByForm" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>CurrentUserByForm</title></head>
<body>
<span id="SpanHeader" runat="server"></span>
</body>
</html>

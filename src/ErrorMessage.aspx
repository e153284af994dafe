<%@ Page Language="C#" Inherits="PrivaTo.ErrorMessage" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>ErrorMessage</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>

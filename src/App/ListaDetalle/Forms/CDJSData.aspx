<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.ListaDetalle.Forms.CDJSData" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>CDJSData</title></head>
<body>
<form id="cdJSData" runat="server">
</form>
</body>
</html>

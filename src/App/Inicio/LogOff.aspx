<%@ Page Language="C#" Inherits="PrivaTo.App.Inicio.LogOff" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>LogOff</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>

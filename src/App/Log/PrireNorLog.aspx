<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.Log.PrireNorLog" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>PrireNorLog</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>

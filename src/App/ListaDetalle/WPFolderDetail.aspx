<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.ListaDetalle.WPFolderDetail" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>WPFolderDetail</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>

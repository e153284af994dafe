<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.ListaDetalle.Forms.JoinSearch" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>JoinSearch</title></head>
<body>
<asp:DataGrid ID="DataGridSearch" runat="server" AutoGenerateColumns="true" />
</body>
</html>

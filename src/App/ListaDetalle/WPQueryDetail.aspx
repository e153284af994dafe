<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.ListaDetalle.WPQueryDetail" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>WPQueryDetail</title></head>
<body>
<h1 id="folderName"><%: FolderName %></h1>
<a id="folderLink" href="<%: FolderLink %>">Configure</a>
<form id="form1" runat="server"></form>
</body>
</html>

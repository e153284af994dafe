<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.SearchInTree" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>SearchInTree</title></head>
<body>
<form id="Search" runat="server">
</form>
</body>
</html>

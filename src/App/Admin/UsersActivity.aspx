<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.UsersActivity" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>UsersActivity</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>

<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.UserSendPwd" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>UserSendPwd</title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>

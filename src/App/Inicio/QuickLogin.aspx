<%@ Page Language="C#" Inherits="PrivaTo.App.Inicio.QuickLogin" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>QuickLogin</title></head>
<body>
<h1>Quick sign-in</h1>
<form id="frm" runat="server">
  <p><label>Domain <input name="domain" value="domain"></label></p>
  <p><label>User <input name="user"></label></p>
  <p><label>Password <input type="password" name="password"></label></p>
  <p><input type="submit" value="Sign in"></p>
  <p class="message"><asp:Label id="Label1" runat="server" /></p>
</form>
</body>
</html>

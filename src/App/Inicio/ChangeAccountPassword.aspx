<%@ Page Language="C#" Inherits="PrivaTo.App.Inicio.ChangeAccountPassword" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>ChangeAccountPassword</title></head>
<body>
<form id="frmChangeAccountPassword" runat="server">
  <h1><wf:CLabel id="CLabel1" runat="server" /></h1>
  <p><label>Domain <input name="domain" value="domain"></label></p>
  <p><label>User <input name="user"></label></p>
  <p><label>Password <input type="password" name="password"></label></p>
  <p><label>New password <input type="password" name="newPassword"></label></p>
  <p><label>Confirm the new password <input type="password" name="confirmPassword"></label></p>
  <p><input type="submit" value="Change"></p>
  <p class="message"><asp:Label id="Label1" runat="server" /></p>
</form>
</body>
</html>

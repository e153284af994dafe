<%@ Page Language="C#" Inherits="PrivaTo.App.Inicio.LockedAccount" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>LockedAccount</title></head>
<body>
<form id="frmUnlockAccountPassword" runat="server">
  <h1><wf:CLabel id="CLabel1" runat="server" /></h1>
  <p><label>Domain <input name="domain" value="domain"></label></p>
  <p><label>User <input name="user"></label></p>
  <p><label>Password <input type="password" name="password"></label></p>
  <p><label>Observation <input name="observation"></label></p>
  <p><input type="submit" value="Unlock"></p>
  <p class="message"><asp:Label id="Label1" runat="server" /></p>
</form>
</body>
</html>

<%@ Page Language="C#" Inherits="PrivaTo.App.Inicio.ForgotPassword" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>ForgotPassword</title></head>
<body>
<form id="frmForgotPassword" runat="server">
  <h1><wf:CLabel id="CLabel1" runat="server" /></h1>
  <p><label>Domain <input name="domain" value="domain"></label></p>
  <p><label>User <input name="user"></label></p>
  <p><label>Answer to your secret question <input name="answer"></label></p>
  <p><input type="submit" value="Send a new password"></p>
  <p class="message"><asp:Label id="Label1" runat="server" /></p>
</form>
</body>
</html>

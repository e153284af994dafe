<%@ Page Language="C#" Inherits="PrivaTo.ClaimsTest" AutoEventWireup="true" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>ClaimsTest</title></head>
<body>
<form id="form1" runat="server">
  <p>User: <asp:Label id="lblUserName" runat="server" /></p>
  <p>Authenticated: <asp:Label id="lblStatus" runat="server" /></p>
  <asp:GridView id="dgrClaims" runat="server" AutoGenerateColumns="true" />
</form>
</body>
</html>

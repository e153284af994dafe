<%@ Page Language="C#" Inherits="PrivaTo.ECMError" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>ECMError</title></head>
<body>
<form id="form1" runat="server">
  <asp:Image id="img1" runat="server" ImageUrl="~/img/error.png" AlternateText="Error" />
</form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.WorkPortal.ConfigureCustomFolder" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>ConfigureCustomFolder</title></head>
<body>
<form id="Form1" runat="server">
  <p>Name <input type="text" name="name" /> Filter <input type="text" name="filter" /></p>
  <input type="hidden" id="h_Button" runat="server" />
  <input type="submit" value="Save" onclick="document.getElementById('h_Button').value='save';" />
</form>
</body>
</html>

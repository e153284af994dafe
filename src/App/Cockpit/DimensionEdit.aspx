<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.Cockpit.DimensionEdit" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>DimensionEdit</title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>

<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.LocalizationResources.OperationsLoc" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>OperationsLoc</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>

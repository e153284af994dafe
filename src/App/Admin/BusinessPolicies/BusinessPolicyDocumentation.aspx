<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.BusinessPolicyDocumentation" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>BusinessPolicyDocumentation</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>

<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.ProfilesAdminSearch" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>ProfilesAdminSearch</title></head>
<body>
<p><wf:CLabel id="lblHelp" runat="server" /></p>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.Cockpit.GraphicQuery" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>GraphicQuery</title></head>
<body>
<form id="form1" runat="server">
  <div id="graphicQuery" data-case="<%= CaseId %>" data-workflow="<%= WorkflowId %>" data-service="<%= WebServiceUri %>"></div>
</form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.ListaDetalle.ShowDateRanges" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>ShowDateRanges</title></head>
<body>
<input type="hidden" id="selected" value="<%= HttpUtility.HtmlAttributeEncode(GetSelectedValue()) %>" />
<form id="Filter_Tree" runat="server">
</form>
</body>
</html>

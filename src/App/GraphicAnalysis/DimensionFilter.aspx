<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.GraphicAnalysis.DimensionFilter" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>DimensionFilter</title></head>
<body>
<input type="hidden" id="h_Dimension" value="<%= HttpUtility.HtmlAttributeEncode(GetDimension()) %>" />
</body>
</html>

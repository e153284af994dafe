<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.Cockpit.graphicqueryframe" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>graphicqueryframe</title></head>
<body>
<wf:CWPHtmlInputButton id="zoomin" value="Zoom in" runat="server" />
<wf:CWPHtmlInputButton id="zoomout" value="Zoom out" runat="server" />
<wf:CWPHtmlInputButton id="trail" value="Trail" runat="server" />
<wf:CWPHtmlInputButton id="currentstate" value="Current state" runat="server" />
<wf:CWPHtmlInputButton id="bimeasures" value="BI measures" runat="server" />
<wf:CWPHtmlInputButton id="close" value="Close" runat="server" />

</body>
</html>

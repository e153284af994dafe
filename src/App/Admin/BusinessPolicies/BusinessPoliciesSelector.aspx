<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.BusinessPoliciesSelector" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>BusinessPoliciesSelector</title></head>
<body>
<div class="documentation"><wf:CLabel id="lblDocumentation" runat="server" />: <wf:CLabel id="lblRTFLink" runat="server" /> <wf:CLabel id="lblAttachmentLink" runat="server" /></div>
<div class="definition"><wf:CLabel id="lblEditDefinition" runat="server" /> <wf:CLabel id="lblEditDefinitionDescription" runat="server" />
  <wf:CWPHtmlInputButton id="btnBack" runat="server" onclick="history.back()" /> <wf:CWPHtmlInputButton id="btnCancel" runat="server" onclick="location.reload()" /> <wf:CWPHtmlInputButton id="btnUpdate" runat="server" /></div>
<ul class="add">
  <li><wf:CLabel id="lblAddPrecondition" runat="server" /></li>
  <li><wf:CLabel id="lblAddPolicyRule" runat="server" /></li>
  <li><wf:CLabel id="lblAddDecisionTable" runat="server" /></li>
  <li><wf:CLabel id="lblAddRuleGroup" runat="server" /></li>
</ul>
</body>
</html>

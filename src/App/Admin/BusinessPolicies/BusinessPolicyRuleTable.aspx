<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.BusinessPolicyRuleTable" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<%@ Register TagPrefix="bp" TagName="DecisionTableContainer" Src="~/App/Admin/BusinessPolicies/DecisionTableContainer.ascx" %>
<%@ Register TagPrefix="bp" TagName="DecisionTableElements" Src="~/App/Admin/BusinessPolicies/DecisionTableElements.ascx" %>
<%@ Register TagPrefix="bp" TagName="IfThenContainer" Src="~/App/Admin/BusinessPolicies/IfThenContainer.ascx" %>
<%@ Register TagPrefix="bp" TagName="IfThenElements" Src="~/App/Admin/BusinessPolicies/IfThenElements.ascx" %>
<%@ Register TagPrefix="bp" TagName="MorphEditor" Src="~/App/Admin/BusinessPolicies/MorphEditor.ascx" %>
<%@ Register TagPrefix="bp" TagName="RuleTableContainer" Src="~/App/Admin/BusinessPolicies/RuleTableContainer.ascx" %>
<%@ Register TagPrefix="bp" TagName="RuleTableElements" Src="~/App/Admin/BusinessPolicies/RuleTableElements.ascx" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>BusinessPolicyRuleTable</title></head>
<body>
<form id="frmPolicyItem" runat="server">
  <bp:RuleTableContainer id="ruleTableContainer" runat="server" />
  <bp:RuleTableElements id="ruleTableElements" runat="server" />
  <bp:IfThenContainer id="ifThenContainer" runat="server" />
  <bp:IfThenElements id="ifThenElements" runat="server" />
  <bp:MorphEditor id="morphEditorControls" runat="server" />
  <wf:CWPHtmlInputButton id="btnReload" runat="server" onclick="location.reload()" /> <wf:CWPHtmlInputButton id="btnSave" runat="server" /> <wf:CWPHtmlInputButton id="btnDiscard" runat="server" /> <wf:CWPHtmlInputButton id="btnApply" runat="server" />
</form>
</body>
</html>

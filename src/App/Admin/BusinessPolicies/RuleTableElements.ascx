<%@ Control Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.RuleTableElements" AutoEventWireup="true" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<div class="ruleTableElements"><a href="#" class="addRule"><wf:CLabel id="lblAddRuleCode" runat="server" Text="Add a rule" /></a></div>

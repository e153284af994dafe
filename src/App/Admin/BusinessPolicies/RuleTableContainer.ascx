<%@ Control Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.RuleTableContainer" AutoEventWireup="true" %>
<table class="ruleTable"><tr><th>Rule</th><th>Condition</th><th>Statement</th></tr></table>

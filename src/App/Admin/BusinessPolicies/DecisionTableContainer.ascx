<%@ Control Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.DecisionTableContainer" AutoEventWireup="true" %>
<table class="decisionTable"><tr><th>Condition</th><th>Result</th></tr></table>

<%@ Control Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.DecisionTableElements" AutoEventWireup="true" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<div class="decisionTableElements"><a href="#" class="addRow"><wf:CLabel id="lblAddRow" runat="server" Text="Add a row" /></a></div>

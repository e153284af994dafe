<%@ Control Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.IfThenElements" AutoEventWireup="true" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<div class="ifThenElements"><a href="#" class="addCondition"><wf:CLabel id="lblAddCondition" runat="server" Text="Add a condition" /></a> <a href="#" class="addStatement"><wf:CLabel id="lblAddExecutionStatement" runat="server" Text="Add a statement" /></a></div>

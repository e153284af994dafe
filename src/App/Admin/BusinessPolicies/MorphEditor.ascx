<%@ Control Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.MorphEditor" AutoEventWireup="true" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<div class="morphEditor"><select class="constant"><option value="true"><wf:CLabel id="lblConstantTrue" runat="server" Text="true" /></option><option value="false"><wf:CLabel id="lblConstantFalse" runat="server" Text="false" /></option></select></div>

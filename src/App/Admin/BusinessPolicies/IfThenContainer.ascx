<%@ Control Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.IfThenContainer" AutoEventWireup="true" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<div class="ifThen">
  <div class="if"><wf:CLabel id="lblIf" runat="server" Text="If" />
    <select class="joiner"><option><wf:CLabel id="lblAndOption" runat="server" Text="and" /></option><option><wf:CLabel id="lblOrOption" runat="server" Text="or" /></option></select>
    <span class="and"><wf:CLabel id="lblAnd" runat="server" Text="And" /></span> <span class="or"><wf:CLabel id="lblOr" runat="server" Text="Or" /></span></div>
  <div class="then"><wf:CLabel id="lblThen" runat="server" Text="Then" /></div>
  <div class="else"<%= ShowThenElse ? "" : " style=\"display:none\"" %>><wf:CLabel id="lblElse" runat="server" Text="Else" /></div>
</div>

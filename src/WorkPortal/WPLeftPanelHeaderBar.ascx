<%@ Control Language="C#" Inherits="PrivaTo.WorkPortal.WPLeftPanelHeaderBar" AutoEventWireup="true" %>
<div class="WPLeftPanelHeaderBar<%= IsFirstImage ? " first" : "" %>" id="<%: BAName %>">
  <a href="<%: HRef %>"><% if (BAImageName.Length > 0) { %><img src="<%: BAImageName %>" alt=""><% } %><span><%: BADisplayName %></span></a>
</div>

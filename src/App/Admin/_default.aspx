<%@ Page Language="C#" Inherits="PrivaTo.App.Admin._Default" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Administration</title></head>
<body>
<form id="Default" runat="server">
  <span id="SpanHeader" runat="server"></span>
  <ul class="adminMenu">
    <li><a href="ListUsers.aspx"><wf:CLabel id="CLabel1" runat="server" Text="Users" /></a></li>
    <li><a href="WUser.aspx"><wf:CLabel id="CLabel2" runat="server" Text="New user" /></a></li>
    <li><a href="ProfilesAdminSearch.aspx"><wf:CLabel id="CLabel3" runat="server" Text="Profiles" /></a></li>
    <li><a href="Entity.aspx"><wf:CLabel id="CLabel4" runat="server" Text="Entities" /></a></li>
    <li><a href="CasesMonitor.aspx"><wf:CLabel id="CLabel5" runat="server" Text="Cases monitor" /></a></li>
    <li><a href="Licenses.aspx"><wf:CLabel id="CLabel6" runat="server" Text="Licences" /></a></li>
    <li><a href="Encrypt.aspx"><wf:CLabel id="CLabel7" runat="server" Text="Encrypt a text" /></a></li>
    <li><a href="UserPendingRequests.aspx"><wf:CLabel id="lblUserPendingRequests" runat="server" Text="Pending user requests" /></a></li>
    <li><a href="AsynchDisabledWorkitems.aspx"><wf:CLabel id="lblAsynchWIRetries" runat="server" Text="Asynchronous work items in error" /></a></li>
    <li><a href="UsersActivity.aspx"><wf:CLabel id="Clabel8" runat="server" Text="Users' activity" /></a></li>
    <li><a href="AuthLogQuery.aspx"><wf:CLabel id="lblAuthLogQuery" runat="server" Text="Authentication log" /></a></li>
  </ul>
</form>
</body>
</html>

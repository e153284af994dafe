<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.AuthLogQuery" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>AuthLogQuery</title></head>
<body>
<form id="frm" runat="server">
  <h2><wf:CLabel id="lblHeader" runat="server" /></h2>
  <p><wf:CLabel id="lblDomain" runat="server" /> <input name="domain"></p>
  <p><wf:CLabel id="lblUsername" runat="server" /> <input name="username"></p>
  <p><wf:CLabel id="lblEventType" runat="server" /> <select name="eventType"><option value="All">All</option><option>Login</option><option>Logout</option><option>LoginFailed</option><option>PasswordChange</option><option>AccountLocked</option></select></p>
  <p><wf:CLabel id="lblEventSubType" runat="server" /> <select name="eventSubType"><option value="All">All</option><option>Success</option><option>WrongPassword</option><option>UnknownUser</option><option>DisabledUser</option><option>LockedUser</option><option>SessionExpired</option></select></p>
  <p><input type="submit" value="Search"></p>
</form>
</body>
</html>

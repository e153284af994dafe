<%@ Page Language="C#" Inherits="PrivaTo._default" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="WPMainMenu" Src="~/WorkPortal/WPMainMenu.ascx" %>
<%@ Register TagPrefix="uc" TagName="WPMenuButton" Src="~/WorkPortal/WPMenuButton.ascx" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>PrireNor</title></head>
<body>
<div class="header">
  <span class="app">PrireNor</span>
  <span class="user"><%: UserCredential == null ? "" : UserCredential.FullName %></span>
  <uc:WPMenuButton id="BAM" runat="server" MenuId="BAMainMenu" TextResource="MainMenu" />
  <a href="App/Inicio/LogOff.aspx">Sign out</a>
</div>
<div id="BAMainMenu" class="mainMenu" style="width:<%= MainMenuWidth %>px">
  <uc:WPMainMenu id="WPMenuItems" runat="server" />
</div>
<iframe name="BAMainFrame" id="BAMainFrame" src="<%: string.IsNullOrEmpty(sFrameURL) ? "App/Inicio/Inicio.aspx" : sFrameURL %>" style="width:100%;height:80%"></iframe>
</body>
</html>

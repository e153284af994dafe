<%@ Page Language="C#" Inherits="PrivaTo.VerticalMenu" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>VerticalMenu</title></head>
<body>
<ul class="verticalMenu">
  <li><a href="App/Inicio/Inicio.aspx" target="BAMainFrame">Start</a></li>
  <li><a href="App/Admin/_default.aspx" target="BAMainFrame">Administration</a></li>
  <li><a href="App/Inicio/LogOff.aspx" target="_top">Sign out</a></li>
</ul>
<p class="user"><%: UserCredential == null ? "" : UserCredential.FullName %></p>
</body>
</html>

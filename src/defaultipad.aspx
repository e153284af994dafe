<%@ Page Language="C#" Inherits="PrivaTo.defaultipad" AutoEventWireup="true" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>PrireNor</title></head>
<body>
<h1>PrireNor</h1>
<p><a href="App/Inicio/LogOff.aspx">Sign out</a></p>
<iframe name="BAMainFrame" src="App/Inicio/Inicio.aspx" style="width:100%;height:80%"></iframe>
</body>
</html>

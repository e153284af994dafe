<%@ Control Language="C#" Inherits="PrivaTo.WorkPortal.WPMenuButton" AutoEventWireup="false" %>
<a href="#" class="menuButton" onclick="var m=document.getElementById('<%: MenuId %>'); if (m) { m.style.display = m.style.display == 'none' ? '' : 'none'; } return false;"><%: Text %></a>

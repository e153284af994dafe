<%@ Page Language="C#" Inherits="PrivaTo.WorkPortal.WPFrameHeader" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>WPFrameHeader</title></head>
<body>
<div class="frameHeader" data-frame="<%: sFrame %>"><%: sFrameName %></div>
</body>
</html>

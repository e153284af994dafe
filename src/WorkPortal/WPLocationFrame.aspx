<%@ Page Language="C#" Inherits="PrivaTo.WorkPortal.WPLocationFrame" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>WPLocationFrame</title></head>
<body>
<p class="location">The last used location was refreshed.</p>
</body>
</html>

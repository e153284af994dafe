<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.Upload.FormaUploadError" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>FormaUploadError</title></head>
<body>
<form id="form1" runat="server">
  <p>The file could not be uploaded.</p>
</form>
</body>
</html>

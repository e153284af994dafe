<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.Upload.FormaUpload" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>FormaUpload</title></head>
<body>
<form id="frmUpload" runat="server" enctype="multipart/form-data">
  <span id="spnFileUploadLabel" runat="server"></span>
  <input type="file" name="file" />
  <asp:TextBox ID="txtUpload" runat="server" />
  <input type="submit" value="Upload" />
</form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.Upload.UploadImageFile" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>UploadImageFile</title></head>
<body>
<form id="form2" runat="server" enctype="multipart/form-data">
  <input type="file" name="image" accept="image/*" />
  <asp:Button ID="Button1" runat="server" Text="Upload" />
</form>
</body>
</html>

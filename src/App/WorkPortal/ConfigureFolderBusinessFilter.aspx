<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.WorkPortal.FolderBusinessFilter" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>FolderBusinessFilter</title></head>
<body>
<form id="Form1" runat="server">
  <asp:TextBox ID="txtButton" runat="server" Visible="false" />
  <asp:DropDownList ID="Attributes" runat="server" />
  <asp:PlaceHolder ID="PlaceHolderValues" runat="server" />
  <asp:LinkButton ID="btnAddNewValue" runat="server" />
  <input type="submit" name="save" value="Save" />
</form>
</body>
</html>

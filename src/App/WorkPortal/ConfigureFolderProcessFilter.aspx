<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.WorkPortal.FolderProcessFilter" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>FolderProcessFilter</title></head>
<body>
<form id="Form1" runat="server">
  <asp:DropDownList ID="Attributes" runat="server" AutoPostBack="true" />
  <asp:PlaceHolder ID="PlaceHolderValues" runat="server" />
  <asp:LinkButton ID="btnAddNewValue" runat="server" Text="Add another value" />
  <input type="submit" name="save" value="Save" />
</form>
</body>
</html>

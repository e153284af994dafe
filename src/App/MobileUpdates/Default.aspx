<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.MobileUpdates.Default" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Default</title></head>
<body>
<form id="frmUploadUpdates" runat="server" enctype="multipart/form-data">
  <h2><asp:Label ID="lblMobileUpdates" runat="server" Text="Mobile application updates" /></h2>
  <p><asp:Label ID="lblSystem" runat="server" Text="System" AssociatedControlID="ddlDevice" />
    <asp:DropDownList ID="ddlDevice" runat="server"><asp:ListItem Value="android" Text="Android" /><asp:ListItem Value="ios" Text="iOS" /></asp:DropDownList></p>
  <p><asp:Label ID="lblVersion" runat="server" Text="Version" AssociatedControlID="txtVersion" />
    <asp:TextBox ID="txtVersion" runat="server" />
    <asp:RegularExpressionValidator ID="valValidVersion" runat="server" ControlToValidate="txtVersion" ValidationExpression="^\d+(\.\d+){0,3}$" ErrorMessage="The version must be numbers separated by dots." Text="*" />
    <asp:RequiredFieldValidator ID="valFieldRequired" runat="server" ControlToValidate="txtVersion" ErrorMessage="The version is required." Text="*" /></p>
  <p><asp:Label ID="lblFile" runat="server" Text="File (.zip)" AssociatedControlID="fileUpdates" />
    <asp:FileUpload ID="fileUpdates" runat="server" />
    <asp:RegularExpressionValidator ID="valUploadFile" runat="server" ControlToValidate="fileUpdates" ValidationExpression="^.*\.[zZ][iI][pP]$" ErrorMessage="Only .zip files are allowed." Text="*" />
    <asp:RequiredFieldValidator ID="valFileRequired" runat="server" ControlToValidate="fileUpdates" ErrorMessage="The file is required." Text="*" /></p>
  <p><asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" /></p>
  <p><asp:Label ID="lblStatus" runat="server" Visible="false" /></p>
  <asp:ValidationSummary ID="sumUpload" runat="server" />
</form>
</body>
</html>

<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.CaseSearch" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="SelectCategoryItem" Src="~/App/WorkPortal/SelectCategoryItem.ascx" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>CaseSearch</title></head>
<body>
<span id="SpanHeader" runat="server"></span>
<form method="post" action="ListaItemsAdmin.aspx">
  <input type="hidden" name="idApplications" value="<%: strIdAppAuth %>">
  <table>
    <tr><td colspan="3"><uc:SelectCategoryItem id="selectCategoryControl" runat="server" /></td></tr>
    <%= GetOrganizationFilter() %>
    <tr><td colspan="3"><input type="submit" value="Search"></td></tr>
  </table>
</form>
</body>
</html>

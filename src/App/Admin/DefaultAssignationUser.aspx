<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.DefaultAssignationUser" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<%@ Register TagPrefix="uc" TagName="SelectCategoryItem" Src="~/App/WorkPortal/SelectCategoryItem.ascx" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>DefaultAssignationUser</title></head>
<body>
<p><wf:CLabel id="lblHelp" runat="server" /></p>
<p><wf:CLabel id="lblOrganization" runat="server" />: <wf:CLabel id="ClabelOrganization" runat="server" /></p>
<p><wf:CLabel id="lblSelectProcess" runat="server" /> <uc:SelectCategoryItem id="selectCategoryControl" runat="server" /></p>
<p><wf:CLabel id="lblSelectUser" runat="server" /></p>
</body>
</html>

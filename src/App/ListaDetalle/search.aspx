<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.ListaDetalle.search" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<%@ Register TagPrefix="uc" TagName="SelectCategoryItem" Src="~/App/WorkPortal/SelectCategoryItem.ascx" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>search</title></head>
<body>
<form method="get">
<table>
<tr><td><wf:CLabel ID="CLabel1" runat="server">Case search</wf:CLabel></td></tr>
<tr><td><wf:CLabel ID="CLabel2" runat="server">Application and category</wf:CLabel></td><td><uc:SelectCategoryItem ID="selectCategoryControl" runat="server" /></td></tr>
<tr><td><wf:CLabel ID="CLabel30" runat="server">Text or case number</wf:CLabel></td><td><input type="text" name="text" /></td></tr>
<tr><td><wf:CLabel ID="CLabel4" runat="server"></wf:CLabel><wf:CLabel ID="CLabel5" runat="server"></wf:CLabel><wf:CLabel ID="CLabel6" runat="server"></wf:CLabel><wf:CLabel ID="CLabel7" runat="server"></wf:CLabel><wf:CLabel ID="CLabel8" runat="server"></wf:CLabel><wf:CLabel ID="CLabel9" runat="server"></wf:CLabel></td></tr>
<tr><td><input type="submit" value="Search" /><wf:CLabel ID="CLabel3" runat="server"></wf:CLabel></td></tr>
</table>
</form>
</body>
</html>

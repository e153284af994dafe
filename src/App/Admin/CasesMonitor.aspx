<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.CasesMonitor" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<%@ Register TagPrefix="ctl" Namespace="PrireNor.UI.Controls" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>CasesMonitor</title></head>
<body>
<form id="Form1" runat="server">
  <h2><wf:CLabel id="CLabel1" runat="server" /></h2>
  <p><wf:CLabel id="Clabel6" runat="server" /></p>
  <p><wf:CLabel id="CLABEL8" runat="server" /> <input type="checkbox" id="chkOnlyUserInformation" runat="server"></p>
  <input type="hidden" id="h_redirect" runat="server">
  <fieldset><wf:CLabel id="Clabel2" runat="server" /> <asp:DropDownList id="ddlArea" runat="server" /> <wf:CButton id="btnArea" runat="server" />
    <asp:DataGrid id="dgArea" runat="server" /><input type="hidden" id="h_Area" runat="server"></fieldset>
  <fieldset><wf:CLabel id="Clabel5" runat="server" /> <asp:DropDownList id="ddlSkill" runat="server" /> <wf:CButton id="btnSkill" runat="server" />
    <asp:DataGrid id="dgSkill" runat="server" /><input type="hidden" id="h_Skill" runat="server"></fieldset>
  <fieldset><wf:CLabel id="Clabel3" runat="server" /> <asp:DropDownList id="ddlRole" runat="server" /> <wf:CButton id="btnRole" runat="server" />
    <asp:DataGrid id="dgRole" runat="server" /><input type="hidden" id="h_Role" runat="server"></fieldset>
  <fieldset><wf:CLabel id="Clabel7" runat="server" /> <ctl:CTreeDropDown id="tddPosition" runat="server" /> <wf:CButton id="btnPosition" runat="server" />
    <asp:DataGrid id="dgPosition" runat="server" /><input type="hidden" id="h_Position" runat="server"></fieldset>
  <fieldset><wf:CLabel id="Clabel4" runat="server" /> <ctl:CTreeDropDown id="tddLocation" runat="server" /> <wf:CButton id="btnLocation" runat="server" />
    <asp:DataGrid id="dgLocation" runat="server" /><input type="hidden" id="h_Location" runat="server"></fieldset>
</form>
</body>
</html>

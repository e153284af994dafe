<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.AdminDocumentTemplates" AutoEventWireup="false" %>
<%@ Register TagPrefix="wf" Namespace="PrireNor.UI.WFBase" Assembly="PrireNor.Stubs" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>AdminDocumentTemplates</title></head>
<body>
<form id="form1" runat="server">
  <h2><wf:CLabel id="CLabel1" runat="server" /></h2>
  <p><wf:CLabel id="CLabel6" runat="server" />: <wf:CLabel id="lblLicense" runat="server" /></p>
  <asp:Table id="tblLicense" runat="server" border="1">
    <asp:TableHeaderRow><asp:TableHeaderCell><wf:CLabel id="CLabel2" runat="server" /></asp:TableHeaderCell><asp:TableHeaderCell><wf:CLabel id="CLabel3" runat="server" /></asp:TableHeaderCell><asp:TableHeaderCell><wf:CLabel id="CLabel4" runat="server" /></asp:TableHeaderCell></asp:TableHeaderRow>
  </asp:Table>
  <p><asp:Label id="LblMessage" runat="server" /></p>
  <p><wf:CButton id="CButton1" runat="server" /> <wf:CButton id="btnBuy" runat="server" Text="Buy" /> <wf:CButton id="btnLicense" runat="server" Text="Licence" /></p>
</form>
</body>
</html>

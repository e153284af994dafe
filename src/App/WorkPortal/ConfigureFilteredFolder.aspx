<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.WorkPortal.ConfigureFilteredFolder" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>ConfigureFilteredFolder</title></head>
<body>
<form id="Form1" runat="server">
  <p>Name <input type="text" name="name" /> Filter <input type="text" name="filter" /></p>
  <p>Months <asp:RangeValidator ID="valMonths" runat="server" Type="Integer" MinimumValue="0" MaximumValue="120" ErrorMessage="Months: 0 to 120." /></p>
  <p>Days <asp:RangeValidator ID="valDays" runat="server" Type="Integer" MinimumValue="0" MaximumValue="365" ErrorMessage="Days: 0 to 365." /></p>
  <input type="submit" value="Save" />
</form>
</body>
</html>

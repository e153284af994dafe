<%@ Page Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.JoinSearch.Empty" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Empty</title></head>
<body>

</body>
</html>

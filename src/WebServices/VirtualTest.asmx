<%@ WebService Language="C#" Class="PrivaTo.WebServices.VirtualTest" %>

<%@ WebHandler Language="C#" Class="PrivaTo.RestServices.ErrorHandler" %>

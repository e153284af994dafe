<%@ WebService Language="C#" Class="PrivaTo.WebServices.Cache" %>

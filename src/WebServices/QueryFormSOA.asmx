<%@ WebService Language="C#" Class="PrivaTo.WebServices.QueryFormSOA" %>

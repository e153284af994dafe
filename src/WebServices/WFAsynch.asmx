<%@ WebService Language="C#" Class="PrivaTo.WebServices.WFAsynch" %>

<%@ WebService Language="C#" Class="PrivaTo.WebServices.Localization" %>

<%@ WebService Language="C#" Class="PrivaTo.WebServices.EntityManagerSOA" %>

<%@ WebHandler Language="C#" Class="PrivaTo.CacheHandler" %>

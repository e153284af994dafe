<%@ WebHandler Language="C#" Class="PrivaTo.RestServices.DynamicRulesTracer" %>

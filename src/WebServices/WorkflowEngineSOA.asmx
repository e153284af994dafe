<%@ WebService Language="C#" Class="PrivaTo.WebServices.WorkflowEngineSOA" %>

<%@ Application Codebehind="Global.asax.cs" Inherits="PrivaTo.Global" Language="C#" %>

<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.PolicyItemToolbox" AutoEventWireup="false" %>

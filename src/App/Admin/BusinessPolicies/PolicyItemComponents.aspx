<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.PolicyItemComponents" AutoEventWireup="false" %>

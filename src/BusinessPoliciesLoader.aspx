<%@ Page Language="C#" Inherits="PrivaTo.BusinessPoliciesLoader" AutoEventWireup="true" %>

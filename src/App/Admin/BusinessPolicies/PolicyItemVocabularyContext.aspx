<%@ Page Language="C#" Inherits="PrivaTo.App.Admin.BusinessPolicies.PolicyItemVocabularyContext" AutoEventWireup="false" %>

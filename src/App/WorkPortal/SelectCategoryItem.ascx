<%@ Control Language="C#" AutoEventWireup="true" Inherits="PrivaTo.App.WorkPortal.SelectCategoryItem" %>


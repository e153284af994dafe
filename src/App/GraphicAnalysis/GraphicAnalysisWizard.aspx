<%@ Page Language="C#" AutoEventWireup="false" Inherits="PrivaTo.App.GraphicAnalysis.GraphicalAnalysisWizard" %>

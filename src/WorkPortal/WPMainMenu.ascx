<%@ Control Language="C#" Inherits="PrivaTo.WorkPortal.WPMainMenu" AutoEventWireup="true" %>
<%@ Import Namespace="Prirenor.Metadata" %>
<div class="WPMainMenu" data-user="<%: User == null ? "" : User.Credential.UserName %>" data-production="<%= IsProductionEnvironment %>">
<%= AddMenuHeader(AuthorizationPages.MyCasesLately, "menuMyCasesLately") %>
<%= AddMenuOption(AuthorizationPages.MyCasesLately, "App/ListaDetalle/ListaItems.aspx", "img/menu/recent.png", "MyCasesLately") %>
<%= AddMenuFooter(AuthorizationPages.MyCasesLately) %>
<%= AddMenuHeader(AuthorizationPages.MyCases, "menuMyCases") %>
<%= AddMenuOption(AuthorizationPages.MyCases, "App/Inicio/Inicio.aspx", "img/menu/start.png", "Start") %>
<%= AddMenuOption(AuthorizationPages.MyCases, "App/ListaDetalle/ListaItems.aspx", "img/menu/cases.png", "MyCases") %>
<%= AddMenuFooter(AuthorizationPages.MyCases) %>
<%= AddMenuHeader(AuthorizationPages.Admin, "menuAdmin") %>
<%= AddMenuOption(AuthorizationPages.Admin, "App/Admin/_default.aspx", "img/menu/admin.png", "Administration") %>
<%= AddMenuOption(AuthorizationPages.Admin, "App/Admin/ListUsers.aspx", "img/menu/users.png", "Users") %>
<%= AddMenuOption(AuthorizationPages.Admin, "App/Admin/Entity.aspx", "img/menu/entities.png", "Entities") %>
<%= AddMenuOption(AuthorizationPages.Admin, "App/Admin/Licenses.aspx", "img/menu/license.png", "Licenses", !IsProductionEnvironment) %>
<%= AddMenuFooter(AuthorizationPages.Admin) %>
<% if (IsPrirenorAuthentication) { %><a class="menuItem" href="App/Inicio/ChangeAccountPassword.aspx" target="BAMainFrame">Change password</a><% } %>
<a class="menuItem" href="App/Admin/CurrentUser.aspx<%= UserPreferencesForm > 0 ? "?idForm=" + UserPreferencesForm : "" %>" target="BAMainFrame">Preferences</a>
<% if (HasAdvancedDeployment && HasAccessToPage(AuthorizationPages.Admin)) { %><span class="advancedDeployment">Advanced deployment</span><% } %>
</div>

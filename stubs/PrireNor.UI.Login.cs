// Stand-in for the missing product library PrireNor.UI.Login: the sign-in pages of the administrator
// and of mobile users, and the account pages (change password, unlock account), all through the
// authentication service (the seed data's users, sessions in memory).
using System;
using PrireNor.Defs;
using PrireNor.UI.WFBiz;
using Prirenor.Metadata;

namespace PrireNor.UI.Login
{
    /// <summary>The administrator's login: signs in like CLogin, but only users who may open the Admin page; lands on the administration home.</summary>
    public partial class CAdminLogin : CLogin
    {
        protected override string LandingUrl => "~/App/Admin/_default.aspx";

        protected override string RefuseUser(ICredential credential)
        {
            return credential != null && oBLAuthorization.HasAccessToPage(credential, AuthorizationPages.Admin)
                ? null
                : PageOutput.Text("NotAnAdministrator", "The user is not an administrator.");
        }
    }

    /// <summary>The quick (mobile) login: signs in like CLogin when the authentication options allow quick login; lands on the mobile start page.</summary>
    public partial class CQuickLogin : CLogin
    {
        protected override string LandingUrl => "~/defaultsmartphone.aspx";

        protected override void OnLoad(EventArgs e)
        {
            if (!AuthenticationService.IsQuickLoginAllowed())
            {
                PageOutput.SetText(this, "Label1", PageOutput.Text("QuickLoginNotAllowed", "Quick login is not allowed."));
                return;
            }
            base.OnLoad(e);
        }
    }

    /// <summary>
    /// Changes a user's password: a POST with user, password, newPassword and confirmPassword (and
    /// domain); the answer goes to Label1.
    /// </summary>
    public partial class CChangeAccountPassword : PrireNor.UI.WFBiz.CSite
    {
        protected override bool RequiresSession => false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.SetText(this, "CLabel1", PageOutput.Text("ChangePasswordTitle", "Change your password"));
            if (!PageOutput.Posted(this, "user"))
            {
                return;
            }
            if (Request.Form["newPassword"] != Request.Form["confirmPassword"])
            {
                PageOutput.SetText(this, "Label1", PageOutput.Text("PasswordsDiffer", "The new password and its confirmation differ."));
                return;
            }
            var response = AuthenticationService.ChangePassword(Context, Request.Form["domain"], Request.Form["user"], Request.Form["password"],
                Request.Form["newPassword"], Request.Form["secretQuestion"], Request.Form["secretAnswer"]);
            PageOutput.SetText(this, "Label1", response.Success ? PageOutput.Text("PasswordChanged", "The password was changed.") : response.Message);
        }
    }

    /// <summary>Unlocks a locked account: a POST with user and password (and domain, observation); the answer goes to Label1.</summary>
    public partial class CLockedAccount : PrireNor.UI.WFBiz.CSite
    {
        protected override bool RequiresSession => false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            PageOutput.SetText(this, "CLabel1", PageOutput.Text("LockedAccountTitle", "Unlock your account"));
            if (!PageOutput.Posted(this, "user"))
            {
                return;
            }
            var response = AuthenticationService.UnlockAccount(Request.Form["domain"], Request.Form["user"], Request.Form["password"], Request.Form["observation"]);
            PageOutput.SetText(this, "Label1", response.Success ? PageOutput.Text("AccountUnlocked", "The account was unlocked.") : response.Message);
        }
    }
}

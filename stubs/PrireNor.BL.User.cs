// Stand-in for the missing product library PrireNor.BL.User: the signed-in user as the pages hold it
// (CSite.oUser, CSite.GetUserObject), an organization user built from the session's credential.
using PrireNor.Defs;

namespace PrireNor.BL.User
{
    /// <summary>The signed-in user of a page: the organization's user of the session's credential.</summary>
    public partial class CUser : PrireNor.Organization.CUser
    {
        public CUser()
        {
        }

        public CUser(ICredential credential) : base(credential)
        {
        }

        /// <summary>The session's credential (the sign-in stand-in's CCredential).</summary>
        public new PrireNor.Authentication.CCredential Credential
        {
            get { return base.Credential as PrireNor.Authentication.CCredential; }
            set { base.Credential = value; }
        }
    }
}

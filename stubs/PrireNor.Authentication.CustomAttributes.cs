// Stand-in for the missing product library PrireNor.Authentication.CustomAttributes: the markers that
// the project's authorization filter reads on controllers and actions.
using System;

namespace PrireNor.Authentication.CustomAttributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public partial class AllowUserAuthenticatedAttribute : Attribute
    {
    }
}

namespace PrireNor.Authentication.CustomAttributes
{
    using System;
    using System.Linq;
    using Prirenor.Metadata;

    /// <summary>The administration pages whose permission an action needs (checked by IAuthorizationHandlerFacade.ValidatePageAuthorization).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public partial class AuthorizedPagesAttribute : Attribute
    {
        public AuthorizedPagesAttribute(params AuthorizationPages[] pages)
        {
            Pages = pages ?? new AuthorizationPages[0];
        }

        public AuthorizationPages[] Pages { get; }
    }
}

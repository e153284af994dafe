// Stand-in for the missing product library PrireNor.OAuth2.CustomAttributes: the OAuth2 markers that the
// project's authorization filter reads on controllers and actions.
using System;
using PrireNor.Defs.Authentication.OAuth2.Model;

namespace PrireNor.OAuth2.CustomAttributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public partial class AllowOAuth2Attribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public partial class OAuth2ScopeAttribute : Attribute
    {
        public OAuth2ScopeAttribute(OAuth2Scope scope)
        {
            Scope = scope;
        }

        public OAuth2Scope Scope { get; }
    }
}

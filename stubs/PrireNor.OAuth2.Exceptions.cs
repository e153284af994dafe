// Stand-in for the missing product library PrireNor.OAuth2.Exceptions: the OAuth2 exceptions.
using System;

namespace PrireNor.OAuth2.Exceptions
{
    public partial class OAuth2InvalidScopeException : Exception
    {
        public OAuth2InvalidScopeException()
            : base("insufficient_scope")
        {
        }
    }
}

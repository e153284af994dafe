// Stand-in for the missing product library PrireNor.Authentication.Attributes: a marker for actions that
// must not renew the caller's session (read by nothing in this stand-in: sessions never expire here).
using System;

namespace PrireNor.Authentication.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public partial class NoSessionRenewalAttribute : Attribute
    {
    }
}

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

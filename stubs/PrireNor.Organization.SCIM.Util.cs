// Stand-in for the missing product library PrireNor.Organization.SCIM.Util: helpers of the SCIM
// directory synchronization (user-name normalization).
using Prirenor.Injection.Attributes;

namespace PrireNor.Organization.SCIM.Util
{
    public partial interface ISCIMUtil
    {
        /// <summary>The user name as the directory keeps it (trimmed; the domain part of user@domain dropped).</summary>
        string NormalizeUserName(string userName);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class SCIMUtil : ISCIMUtil
    {
        public string NormalizeUserName(string userName)
        {
            var name = (userName ?? string.Empty).Trim();
            var at = name.IndexOf('@');
            return at > 0 ? name.Substring(0, at) : name;
        }
    }
}

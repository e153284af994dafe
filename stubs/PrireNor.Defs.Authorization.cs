// Stand-in for the missing product library PrireNor.Defs.Authorization: the answers of a permission
// check.
namespace PrireNor.Defs.Authorization
{
    public enum AuthorizationJsonPermissionStatus
    {
        Denied,
        Allowed,
        ACCEPTED,
        Show
    }
}

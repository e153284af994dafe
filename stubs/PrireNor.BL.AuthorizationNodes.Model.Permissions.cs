// Stand-in for the missing product library PrireNor.BL.AuthorizationNodes.Model.Permissions: the kinds of
// objects whose permissions the authorization tree shows.
namespace PrireNor.BL.AuthorizationNodes.Model.Permissions
{
    public enum PermissionsType
    {
        Applications,
        Processes,
        Entities,
        Pages
    }
}

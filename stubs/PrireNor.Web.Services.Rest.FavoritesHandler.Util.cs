// Stand-in for the missing product library PrireNor.Web.Services.Rest.FavoritesHandler.Util: the kinds
// of objects a user can mark as favorite.
namespace PrireNor.Web.Services.Rest.FavoritesHandler.Util
{
    public enum FavoritesTypes
    {
        Case = 1,
        Process = 2,
        Query = 3,
        Entity = 4,
        Report = 5
    }
}

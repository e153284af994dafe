// Stand-in for the missing product library PrireNor.Cache.Cache: the names of the global-cache
// regions that the user stand-ins and controllers clear.
namespace PrireNor.Cache.Cache
{
    public static partial class CacheRegions
    {
        public const string UserPhoto = "USERPHOTO";
        public const string UserAuthenticationConfig = "UAUTHPrirenorConfig";
        public const string WorkingTimeUserData = "WTSUD";
        public const string OnlyOneUser = "ONLY_ONE_USER";
    }
}

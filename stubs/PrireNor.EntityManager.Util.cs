// Stand-in for the missing product library PrireNor.EntityManager.Util: id helpers that turn a
// user's integer id into his guid and back (the seed data's users, Stubs.Users).
using System;

namespace PrireNor.EntityManager.Util
{
    public static partial class PrirenorIdUtil
    {
        /// <summary>The guid of the user with that id; Guid.Empty when there is none.</summary>
        public static Guid GetUser(int idUser)
        {
            return Stubs.Users.FindById(idUser)?.Guid ?? Guid.Empty;
        }
    }
}

namespace PrireNor.EntityManager.Util
{
    using System;

    public static partial class PrirenorIdUtil
    {
        /// <summary>The id of the user with that guid; null when there is none.</summary>
        public static int? GetUser(Guid guidUser)
        {
            return Stubs.Users.FindByGuid(guidUser)?.Id;
        }
    }
}

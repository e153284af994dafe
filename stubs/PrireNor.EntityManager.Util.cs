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

namespace PrireNor.EntityManager.Util
{
    using System;
    using System.Linq;

    public static partial class PrirenorIdUtil
    {
        /// <summary>The stable guid of a row of an entity (computed from the entity and the surrogate key).</summary>
        public static Guid GetGuidById(Guid? entity, long surrogateKey)
        {
            return Stubs.ProcessEngine.StableGuid("row:" + entity, surrogateKey);
        }

        /// <summary>The surrogate key of the row of the entity with that guid; -1 when there is none.</summary>
        public static long? GetIdByGuid(Guid entity, Guid instance)
        {
            var rows = Stubs.EntityData.Rows(entity.ToString());
            if (rows == null)
            {
                return -1;
            }

            foreach (var row in rows)
            {
                var key = (long?)row["surrogateKey"] ?? 0;
                if (GetGuidById(entity, key) == instance)
                {
                    return key;
                }
            }

            return -1;
        }
    }
}

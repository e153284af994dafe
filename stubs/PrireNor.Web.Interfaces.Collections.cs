// Stand-in for the missing product library PrireNor.Web.Interfaces.Collections: the collections (facts) a
// user sees (seed.json "collections", through Stubs.PersonalItems) and the data of a collection.
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Collections
{
    public partial interface ICollections
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class Collections : ICollections
    {
    }
}

// IVirtualCollectionManager is declared in PrireNor.Web.Interfaces.Collections (its callers import both that
// namespace and Prirenor.Web.Interfaces.Collections), where the modules bind its implementation; the
// lower-case-r namespace holds CollectionType (stubs/Prirenor.Web.Interfaces.Collections.Enums.cs).

namespace PrireNor.Web.Interfaces.Collections
{
    public partial interface IVirtualCollectionManager
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class VirtualCollectionManager : IVirtualCollectionManager
    {
    }
}

namespace PrireNor.Web.Interfaces.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.Web.Interfaces.Facts.Model;
    using Prirenor.Web.Interfaces.Collections;

    public partial interface ICollections
    {
        /// <summary>The collections of the stakeholders the user is associated with, and those of no stakeholder.</summary>
        IEnumerable<EntityFact> GetCollections(int userId);

        /// <summary>A collection by id (KeyNotFoundException when there is none).</summary>
        EntityFact GetCollectionById(Guid collectionId);
    }

    public partial class Collections
    {
        public IEnumerable<EntityFact> GetCollections(int userId)
        {
            return Stubs.PersonalItems.Collections().Where(c => Stubs.PersonalItems.Sees(c, userId, false)).Select(ToFact).ToList();
        }

        public EntityFact GetCollectionById(Guid collectionId)
        {
            return ToFact(Stubs.PersonalItems.GetCollection(collectionId));
        }

        internal static EntityFact ToFact(Stubs.CollectionRecord c)
        {
            return new EntityFact
            {
                GuidCollection = c.Guid,
                Name = c.Name,
                DisplayName = c.DisplayName,
                CollectionType = c.IsVirtual ? CollectionType.Virtual : CollectionType.Entity,
                MultiReceivers = c.MultiReceivers,
                GuidLeftEntity = c.LeftEntity,
                GuidRightEntity = c.RightEntity,
                SurrogateKeyLeftEntity = c.SurrogateKey,
                Xpath = c.Xpath,
                Order = c.Order
            };
        }
    }
}

namespace PrireNor.Web.Interfaces.Collections
{
    using System;
    using System.Collections.Generic;
    using PrireNor.Defs;
    using PrireNor.Web.Interfaces.Entities.Model;
    using PrireNor.Web.Interfaces.Facts.Model;

    public partial interface IVirtualCollectionManager
    {
        /// <summary>A page of the collection's rows (reached from the instance parameters.SurrogateKey, or the
        /// collection's own when 0), filtered by parameters.Filters; only for a user who sees the collection.</summary>
        CollectionsDataFiltered GetVirtualCollectionData(Guid collectionId, ICredential credential, ParameterDataCollectionsVO parameters);
    }

    public partial class VirtualCollectionManager
    {
        public CollectionsDataFiltered GetVirtualCollectionData(Guid collectionId, ICredential credential, ParameterDataCollectionsVO parameters)
        {
            var collection = Stubs.PersonalItems.GetCollection(collectionId);
            if (credential != null && !Stubs.PersonalItems.Sees(collection, credential.UserId, true))
            {
                throw new UnauthorizedAccessException("The collection " + collectionId + " is not in the user's context.");
            }
            var leftKey = parameters != null && parameters.SurrogateKey > 0 ? parameters.SurrogateKey : collection.SurrogateKey;
            var filters = Stubs.PersonalItems.ReadFilters(parameters?.Filters);
            var rows = Stubs.PersonalItems.CollectionRows(collection, leftKey, parameters?.DefaultFilterApplied ?? false);
            rows = rows.FindAll(r => filters.TrueForAll(f => f.Holds(r)));
            return Stubs.PersonalItems.Page(rows, parameters?.ActualPage ?? 1, parameters?.PageSize ?? 10);
        }
    }
}

namespace PrireNor.Web.Interfaces.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.Web.Interfaces.Facts.Model;

    public partial interface ICollections
    {
        /// <summary>The collections of a stakeholder (seed collections whose "stakeholder" is it).</summary>
        IEnumerable<EntityFact> GetCollectionsFromCache(Guid stakeholderId);
    }

    public partial class Collections
    {
        public IEnumerable<EntityFact> GetCollectionsFromCache(Guid stakeholderId)
        {
            var seed = Stubs.Stakeholders.Find(stakeholderId);
            if (seed == null)
            {
                return new List<EntityFact>();
            }

            var ids = new HashSet<Guid>(Stubs.SeedData.Array("collections").OfType<Newtonsoft.Json.Linq.JObject>()
                .Where(c => (int?)c["stakeholder"] == (int)seed["id"]).Select(c => Guid.Parse((string)c["guid"])));
            return Stubs.PersonalItems.Collections().Where(c => ids.Contains(c.Guid)).Select(ToFact).ToList();
        }
    }
}

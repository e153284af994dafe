// Stand-in for the missing product library Prirenor.Metadata.Entities.Searches: a user's saved searches
// (one per query form over an entity, built from seed.json "queryForms"), listed and read by id.
using System;
using Prirenor.Catalog;

namespace Prirenor.Metadata.Entities.Searches
{
    public partial class MySearch
    {
        public Guid? Id { get; set; }
        public string CatalogName { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The entity (template) the search returns rows of.</summary>
        public Guid Entity { get; set; }
        /// <summary>The search's form (its query form).</summary>
        public Guid Form { get; set; }
        public Objects Type { get; set; } = Objects.MySearch;
    }
}

namespace Prirenor.Metadata.Entities.Searches
{
    /// <summary>The saved searches of a user.</summary>
    public partial interface ISearches
    {
    }

    [Prirenor.Injection.Attributes.DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Singleton)]
    public partial class Searches : ISearches
    {
    }
}

namespace Prirenor.Metadata.Entities.Searches
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using PrireNor.Defs;

    public partial interface ISearches
    {
        /// <summary>The user's saved searches: one per query form of seed.json "queryForms" (those that name
        /// "users" only for them).</summary>
        IEnumerable<MySearch> GetMySearches(ICredential credential);

        /// <summary>A search by id (KeyNotFoundException when there is none).</summary>
        MySearch GetSearchById(Guid searchId, ICredential credential);
    }

    public partial class Searches
    {
        public IEnumerable<MySearch> GetMySearches(ICredential credential)
        {
            return Stubs.SeedData.Array("queryForms").OfType<JObject>()
                .Where(q => credential == null || q["users"] == null || q["users"].Any(u => (int)u == credential.UserId))
                .Select(q =>
                {
                    var name = (string)q["name"];
                    return new MySearch
                    {
                        Id = Guid.Parse((string)q["guid"]),
                        CatalogName = name,
                        DisplayName = (string)q["displayName"] ?? name,
                        Entity = Guid.TryParse((string)q["entity"], out var entity) ? entity : Guid.Empty,
                        Form = Guid.Parse((string)q["guid"])
                    };
                }).ToList();
        }

        public MySearch GetSearchById(Guid searchId, ICredential credential)
        {
            return GetMySearches(null).FirstOrDefault(s => s.Id == searchId)
                   ?? throw new KeyNotFoundException("The search " + searchId + " does not exist.");
        }
    }
}

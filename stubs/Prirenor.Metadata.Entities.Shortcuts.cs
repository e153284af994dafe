// Stand-in for the missing product library Prirenor.Metadata.Entities.Shortcuts: a shortcut to start a
// process (with the category it is listed under), and the shortcuts suggested to a user (the seed
// processes he may start).
using System;

namespace Prirenor.Metadata.Entities.Shortcuts
{
    public partial class ProcessShortcut
    {
        public Guid? Id { get; set; }
        public string CatalogName { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The process the shortcut starts.</summary>
        public Guid Process { get; set; }
        public ProcessClassification Classification { get; set; }
        public bool ShowConfirmation { get; set; }
    }

    /// <summary>The category a shortcut is listed under.</summary>
    public partial class ProcessClassification
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }
}

namespace Prirenor.Metadata.Entities.Shortcuts
{
    /// <summary>The process shortcuts suggested to a user.</summary>
    public partial interface ISuggested
    {
    }

    [Prirenor.Injection.Attributes.DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Singleton)]
    public partial class Suggested : ISuggested
    {
    }
}

namespace Prirenor.Metadata.Entities.Shortcuts
{
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.Defs;

    public partial interface ISuggested
    {
        /// <summary>Shortcuts to the processes the user may start (first task for one of his roles; all for an
        /// Admin), each under its category of seed.json "applications".</summary>
        IEnumerable<ProcessShortcut> GetSuggested(ICredential credential);
    }

    public partial class Suggested
    {
        public IEnumerable<ProcessShortcut> GetSuggested(ICredential credential)
        {
            var seed = Stubs.SeedData.Array("processes").OfType<Newtonsoft.Json.Linq.JObject>().ToList();
            return Stubs.PersonalItems.StartableProcesses(credential.UserId).Select(p =>
            {
                var category = Stubs.PersonalItems.CategoryOf(p);
                var entry = seed.FirstOrDefault(s => (int?)s["id"] == p.Id);
                return new ProcessShortcut
                {
                    Id = Stubs.ProcessEngine.StableGuid("shortcut", p.Id),
                    CatalogName = p.Name,
                    DisplayName = p.DisplayName,
                    Process = p.Guid,
                    Classification = new ProcessClassification { Name = category.Item1, DisplayName = category.Item2 },
                    ShowConfirmation = (bool?)entry?["showConfirmation"] ?? false
                };
            }).ToList();
        }
    }
}

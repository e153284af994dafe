// Stand-in for the missing product library Prirenor.Metadata.Workportal.Themes: the work portal's UI
// themes, metadata objects kept in the in-memory repository (Stubs.MetadataStore), seeded from
// stubs/seed.json ("themes").
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prirenor.Metadata.Workportal.Themes
{
    public partial class Theme
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool Published { get; set; }

        /// <summary>The logo (a data URL or an image path), or null.</summary>
        public string Logo { get; set; }

        /// <summary>Every other value of the theme (colours, fonts...), as the designer sent it.</summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();

        internal static void SeedMetadataStore()
        {
            foreach (JObject seed in Stubs.SeedData.Array("themes").OfType<JObject>())
            {
                var theme = seed.ToObject<Theme>();
                if (!theme.Id.HasValue) theme.Id = Guid.NewGuid();
                Stubs.MetadataStore.Put(theme);
            }
        }
    }
}

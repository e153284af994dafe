// Stand-in for the missing product library Prirenor.Metadata.Provider: a custom data provider of the
// metadata (its class and its settings in each environment).
using System;
using System.Collections.Generic;
using Prirenor.Metadata.Configuration.Environment;
using PrireNor.Defs;

namespace Prirenor.Metadata.Provider
{
    public partial class ProviderEnvironment
    {
        public EnvironmentType EnvironmentName { get; set; }

        public List<KeyValuePair<string, string>> Customs { get; set; } = new List<KeyValuePair<string, string>>();
    }

    public partial class Provider
    {
        public Guid Id { get; set; }

        public string DisplayName { get; set; }

        /// <summary>The id of the provider's AssemblyClass.</summary>
        public Guid Class { get; set; }

        public List<ProviderEnvironment> Environments { get; set; } = new List<ProviderEnvironment>();
    }
}

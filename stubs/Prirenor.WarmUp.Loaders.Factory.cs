// Stand-in for the missing product library Prirenor.WarmUp.Loaders.Factory: gives the one loader of each
// type (MAIN, RULE), with its steps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Prirenor.Injection.Attributes;
using Prirenor.WarmUp.Loaders;

namespace Prirenor.WarmUp.Loaders.Factory
{
    public partial interface ILoadersFactory
    {
        ILoader GetInstance(LoaderType type);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LoadersFactory : ILoadersFactory
    {
        private readonly Dictionary<LoaderType, ILoader> _loaders = new Dictionary<LoaderType, ILoader>();

        public ILoader GetInstance(LoaderType type)
        {
            lock (_loaders)
            {
                ILoader loader;
                if (!_loaders.TryGetValue(type, out loader))
                {
                    loader = new Loader(type, Steps(type));
                    _loaders[type] = loader;
                }
                return loader;
            }
        }

        private static KeyValuePair<string, Action<HttpServerUtility>> Step(string name, Action<HttpServerUtility> action)
        {
            return new KeyValuePair<string, Action<HttpServerUtility>>(name, action);
        }

        private static List<List<KeyValuePair<string, Action<HttpServerUtility>>>> Steps(LoaderType type)
        {
            if (type == LoaderType.RULE)
            {
                return new List<List<KeyValuePair<string, Action<HttpServerUtility>>>>
                {
                    new List<KeyValuePair<string, Action<HttpServerUtility>>>
                    {
                        // Reads the rule actions that the entities of the seed data declare.
                        Step("EntityActions", server => Stubs.SeedData.Array("entities").SelectMany(e => e["actions"] ?? new Newtonsoft.Json.Linq.JArray()).ToList())
                    }
                };
            }
            return new List<List<KeyValuePair<string, Action<HttpServerUtility>>>>
            {
                new List<KeyValuePair<string, Action<HttpServerUtility>>>
                {
                    Step("Settings", server =>
                    {
                        if (Prirenor.Settings.CSettingsFactory.Settings == null) throw new InvalidOperationException("No settings");
                    }),
                    Step("SeedData", server => Stubs.SeedData.Root.ToString())
                },
                new List<KeyValuePair<string, Action<HttpServerUtility>>>
                {
                    // Opens the database of the DSNDB setting and reads its information table.
                    Step("Database", server =>
                    {
                        using (var provider = Prirenor.DA.CDataServiceFactory.getDatabaseFactory().createDataProvider())
                        {
                            provider.RunQuery("SELECT * FROM BIZAGIINFO", "BIZAGIINFO");
                        }
                    })
                }
            };
        }
    }
}

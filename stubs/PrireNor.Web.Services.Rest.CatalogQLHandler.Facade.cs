// Stand-in for the missing product library PrireNor.Web.Services.Rest.CatalogQLHandler.Facade: the REST
// facade of catalog queries, handing on to the catalog query services (Prirenor.Catalog.Interfaces).
using Prirenor.Catalog.Interfaces;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.CatalogQLHandler.Facade
{
    public partial interface ICatalogQLHandlerFacade
    {
        /// <summary>The objects found, as a JSON array text.</summary>
        string Query(string queryJson);

        bool ExecuteChangeSet(string changeSetJson);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CatalogQLHandlerFacade : ICatalogQLHandlerFacade
    {
        private readonly ICatalogQLClientServices _services;

        public CatalogQLHandlerFacade(ICatalogQLClientServices services)
        {
            _services = services;
        }

        public string Query(string queryJson)
        {
            return _services.QueryJson(queryJson);
        }

        public bool ExecuteChangeSet(string changeSetJson)
        {
            return _services.ExecuteChangeSet(changeSetJson, true, true);
        }
    }
}

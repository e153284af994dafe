// Stand-in for the missing product library Prirenor.Metadata.Adapter.Interfaces: the post-deployment service,
// run on a deployed catalog: it checks the catalog's objects, stamps the deployment time in the project's
// information (BIZAGIINFO.LastUpdateDateAndTime) and keeps a record of the deployment.
using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.DA;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Adapter.Exceptions;
using Prirenor.Metadata.Adapter.Helpers;
using Prirenor.Metadata.Adapter.Services;

namespace Prirenor.Metadata.Adapter.Interfaces
{
    public partial interface IAdapterPostDeploymentService
    {
        void Execute(Prirenor.MD.Deployment.Catalog catalog, CConfiguration configuration);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AdapterPostDeploymentService : IAdapterPostDeploymentService
    {
        public void Execute(Prirenor.MD.Deployment.Catalog catalog, CConfiguration configuration)
        {
            if (catalog == null)
            {
                throw new PostDeploymentException("No catalog was given.");
            }
            var invalid = catalog.Objects.FirstOrDefault(o => string.IsNullOrEmpty(o.Id) || (int)o.Type < 0);
            if (invalid != null)
            {
                throw new PostDeploymentException("The catalog object '" + (invalid.Name ?? invalid.Id) + "' has no id or an unknown type.");
            }
            var now = DateTime.Now;
            using (var provider = CDataServiceFactory.getDatabaseFactory().createDataProvider(configuration))
            {
                provider.RunNonQuery("INSERT INTO BIZAGIINFO (infoKey, infoValue) VALUES ('LastUpdateDateAndTime', @now) ON DUPLICATE KEY UPDATE infoValue = @now",
                    new Dictionary<string, object> { { "now", now.ToString("yyyy-MM-dd HH:mm:ss") } });
            }
            PostDeploymentHistory.Add(new PostDeploymentRecord
            {
                ExecutedAt = now,
                ObjectsByType = CatalogSummaryHelper.CountByType(catalog),
                References = catalog.References.Count,
                CatalogObjects = Prirenor.MD.DataServices.CatalogDataService.CountObjects(configuration)
            });
        }
    }
}

/*
 * Merges a deployment catalog by passing its dataset to a stored procedure and then running the
 * post-deployment service, on a provider that is disposed when the method ends. A transaction is
 * begun unless one is already open. It is committed only after both steps succeed. If either step
 * throws, it is rolled back and the exception is rethrown.
 */
using System;
using System.Linq.Expressions;
using System.Data;
using Prirenor.DA;
using Prirenor.MD.Deployment;
using Prirenor.Metadata.Adapter.Exceptions;
using Prirenor.Metadata.Adapter.Helpers;
using Prirenor.MD.DataServices;
using Prirenor.Trace;
using Prirenor.Metadata.Adapter.Services;
using Prirenor.Metadata.Adapter.Interfaces;

using Prirenor.Metadata.CatalogMergeComponent;

using Prirenor.Injection.Attributes;

namespace PrivaTo.Rest.Controllers.Deployment
{
    [DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Transient)]
    public class CatalogMerge : ICatalogMerge
    {
        private readonly IAdapterPostDeploymentService _postDeploymentService;
 
        const string procedureName = "spBA_SQL_PrirenorCatalogMerge";

        public CatalogMerge(IAdapterPostDeploymentService postDeploymentService)
        {
            _postDeploymentService = postDeploymentService;
        }

        public void RunPrirenorCatalogMergeProcedure(Prirenor.MD.Deployment.Catalog catalog, DataSet catalogDataset)
        {

            using (IDataProvider provider = CDataServiceFactory.getDatabaseFactory().createDataProvider(CConfiguration.DefaultConfiguration))
            {
                provider.CommandTimeout = 600;
                provider.DisablePropertiesForDeployment = true;

                // A transaction is begun only if the provider does not already hold one, so both
                // steps below share it.
                if (!provider.InTransaction)
                {
                    provider.BeginTransaction();
                }

                try
                {
                    provider.RunCustomTypesProc(procedureName, catalogDataset);

                    // This runs before the commit, so an exception here also rolls back the
                    // procedure's changes.
                    _postDeploymentService.Execute(catalog, CConfiguration.DefaultConfiguration);

                    if (provider.InTransaction)
                    {
                        provider.Commit();
                    }
                }
                catch (Exception)
                {
                    if (provider.InTransaction)
                    {
                        provider.Rollback(true);
                    }
                    // Rethrowing with a bare throw keeps the original stack trace.
                    throw;
                }
            }
        }
    }
}

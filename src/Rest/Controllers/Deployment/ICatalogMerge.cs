/*
 * Single-method contract that runs a catalog merge procedure for a Catalog and its DataSet.
 */
using System.Data;

namespace PrivaTo.Rest.Controllers.Deployment
{
    public interface ICatalogMerge
    {
        void RunPrirenorCatalogMergeProcedure(Prirenor.MD.Deployment.Catalog catalog, DataSet catalogDataset);
    }
}

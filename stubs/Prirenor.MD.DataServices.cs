// Stand-in for the missing product library Prirenor.MD.DataServices: counts of the metadata catalog's rows
// in the database.
using System;
using System.Collections.Generic;
using Prirenor.DA;

namespace Prirenor.MD.DataServices
{
    public static partial class CatalogDataService
    {
        /// <summary>The number of catalog objects (not deleted) in the database of the configuration.</summary>
        public static int CountObjects(CConfiguration configuration)
        {
            using (var provider = CDataServiceFactory.getDatabaseFactory().createDataProvider(configuration))
            {
                var table = provider.RunQuery("SELECT COUNT(*) AS n FROM BABIZAGICATALOG WHERE deleted = 0", "N", new Dictionary<string, object>()).Tables["N"];
                return Convert.ToInt32(table.Rows[0][0]);
            }
        }
    }
}

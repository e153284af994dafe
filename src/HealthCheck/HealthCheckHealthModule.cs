/*
 * Registers a Health module whose single test, HealthMotor, runs a select-all query on the info
 * table through a fresh data provider and reports how long that took.
 */
using PrireNor.Defs.HealthCheck.Definitions;
using PrireNor.Defs.HealthCheck.Elements;
using PrireNor.Defs.HealthCheck.Interfaces;
using PrireNor.Defs.HealthCheck.Util;
using Prirenor.DA;
using Prirenor.DA.Defs;
using Prirenor.Metadata;
using Prirenor.Metadata.Configuration;
using PrireNor.Defs;

namespace PrivaTo.HealthCheck
{
    public class HealthCheckHealthModule : IHealthCheckBaseModule
    {
        private bool _prepared;

        public string Id => "Health";

        public string Name => "Health";

        public string Description => "";

        public bool Prepared
        {
            get => _prepared;
            set => _prepared = value;
        }

        /// <summary>
        /// Only sets the Prepared flag; the module holds no other state and registers no
        /// parameters, and HealthMotor does not read hcParams.
        /// </summary>
        public void PrepareModule()
        {
            _prepared = true;
        }

        public void RegisterParameters(HealthCheckParamsDescriptorCollector paramsDescriptorCollector)
        {
        }
        
        [HealthCheckTestMethod(
            "a0f31495-8619-4150-b062-046b9a93a354",
            "HealthMotor",
            Description = "",
            Architecture = HealthCheckArchitecture.Rest,
            Scope = HealthCheckScope.Node)]
        public HealthCheckResult HealthMotor(HealthCheckParams hcParams)
        {
            HealthCheckResult result = new HealthCheckResult();
            // The query rows are discarded and only the elapsed time is reported, under the key
            // timeExecutionForPrirenorInfoMs; an exception from the query is not caught here.
            var timeExecutionForPrirenorInfoMs = HealthCheckUtilities.ExecutionTimeBlockCode(QueryToPrirenorInfo);
            
            result.AddData("timeExecutionForPrirenorInfoMs", timeExecutionForPrirenorInfoMs);

            return result;
        }

        /// <summary>
        ///  Execute a query to table PrirenorInfo
        /// </summary>
        private void QueryToPrirenorInfo()
        {
            // The provider is disposed whether the query returns or throws.
            using (IDataProvider dataProvider = UtilServer.CreateDataProvider())
            {
                string query = "SELECT * FROM BIZAGIINFO";
                dataProvider.RunQuery(query, "BIZAGIINFO");
            }
        }
    }
}

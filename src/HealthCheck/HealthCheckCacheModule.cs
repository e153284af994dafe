/*
 * Reports cache health-check data. PrepareModule reads two synchronization settings into fields
 * and marks the module prepared. The on-demand GlobalCacheSummary test returns those stored values
 * together with the global cache's live enabled flag and element count. PrepareModule has to run
 * before GlobalCacheSummary, or the two setting entries are added while their fields are still
 * null.
 */
using PrireNor.Cache;
using PrireNor.Defs.HealthCheck.Definitions;
using PrireNor.Defs.HealthCheck.Elements;
using PrireNor.Defs.HealthCheck.Interfaces;
using Prirenor.Settings;
using System;
using System.Linq;

namespace PrivaTo.HealthCheck
{
    public class HealthCheckCacheModule : IHealthCheckBaseModule
    {
        /// <summary>
        /// Backing field for Prepared. It is set to true only by PrepareModule, or by whatever a
        /// caller assigns through the setter.
        /// </summary>
        private bool _prepared;

        public string Id { get { return "Cache"; } }

        public string Name { get { return "Cache"; } }

        public string Description { get { return string.Empty; } }

        public bool Prepared
        {
            get
            {
                return _prepared;
            }
            set
            {
                _prepared = value;
            }
        }

        /// <summary>
        /// Settings values are read once in PrepareModule, with string.Empty passed as the fallback
        /// argument. Later changes to the settings are not seen until PrepareModule runs again.
        /// </summary>
        private string _cacheSyncMode;
        private string _dbCacheSynchInterval;

        public void PrepareModule()
        {
            _cacheSyncMode = CSettingsFactory.GetValue("REMOTE_CACHE_SYNCHRONIZATION_TYPE", string.Empty);
            _dbCacheSynchInterval = CSettingsFactory.GetValue("DBSynchCacheInterval", string.Empty);

            _prepared = true;
        }

        public void RegisterParameters(HealthCheckParamsDescriptorCollector paramsDescriptorCollector)
        {
        }

        /// <summary>
        /// The test is run only on demand and is identified by the id string rather than by the
        /// method name.
        /// </summary>
        [HealthCheckTestMethod("2245590b-f5f0-41e1-8d73-d5397a736d25", "GlobalCacheSummary", Description = "", Architecture = HealthCheckArchitecture.PRIRENOR, Scope = HealthCheckScope.ONDEMAND)]
        public HealthCheckResult GlobalCacheSummary(HealthCheckParams hcParams)
        {
            var result = new HealthCheckResult();

            result.AddData("cacheSyncMode", _cacheSyncMode);
            result.AddData("dbCacheSynchInterval", _dbCacheSynchInterval);

            // Unlike the two settings entries, these values are read from the global cache on
            // every call, so each run reflects its current state.
            result.AddData("globalCacheEnabled", CCacheManager.GlobalCache.Enabled);
            result.AddData("globalCacheCountElements", CCacheManager.GlobalCache.Count);

            return result;
        }

        private HealthCheckResult TopCacheCountElements(int top)
        {
            var result = new HealthCheckResult();

            CCacheManagerElement[] totalCacheElements = CCacheManager.GlobalCache.GetAllData();

            return result;
        }
    }
}

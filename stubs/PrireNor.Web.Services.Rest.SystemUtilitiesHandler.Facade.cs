// Stand-in for the missing product library PrireNor.Web.Services.Rest.SystemUtilitiesHandler.Facade: the
// database benchmark, timing queries run on the database of the DSNDB setting.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Prirenor.DA;
using Prirenor.Injection.Attributes;
using PrireNor.Web.Services.Rest.SystemUtilitiesHandler.Model;

namespace PrireNor.Web.Services.Rest.SystemUtilitiesHandler.Facade
{
    public partial interface ISystemUtilitiesHandlerFacade
    {
        /// <summary>Runs each benchmark query up to maxIterationsByTest times, within maxSecondsByTest each.</summary>
        DatabaseBenchmarkDiagnosticsResult DatabaseBenchmarkDiagnostics(int maxSecondsByTest, int maxIterationsByTest);

        /// <summary>Runs a trivial query up to numQueries times within maxSecondsByTest.</summary>
        DatabaseBenchmarkDiagnosticsResult DatabaseBenchmarkDiagnosticsLatency(int maxSecondsByTest, int numQueries);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class SystemUtilitiesHandlerFacade : ISystemUtilitiesHandlerFacade
    {
        private static readonly KeyValuePair<string, string>[] Benchmarks =
        {
            new KeyValuePair<string, string>("ReadInfo", "SELECT * FROM BIZAGIINFO"),
            new KeyValuePair<string, string>("ReadJobs", "SELECT j.*, l.jobExecutionDate FROM JOB j LEFT JOIN JOBLOG l ON l.idJob = j.idJob"),
            new KeyValuePair<string, string>("ReadCatalog", "SELECT guidObject, objName, objTypeName FROM BABIZAGICATALOG")
        };

        public DatabaseBenchmarkDiagnosticsResult DatabaseBenchmarkDiagnostics(int maxSecondsByTest, int maxIterationsByTest)
        {
            var watch = Stopwatch.StartNew();
            var tests = Benchmarks.Select(b => Time(b.Key, b.Value, maxSecondsByTest, maxIterationsByTest)).ToList();
            return new DatabaseBenchmarkDiagnosticsResult { Tests = tests, Success = tests.All(t => t.Error == null), ElapsedMs = watch.Elapsed.TotalMilliseconds };
        }

        public DatabaseBenchmarkDiagnosticsResult DatabaseBenchmarkDiagnosticsLatency(int maxSecondsByTest, int numQueries)
        {
            var watch = Stopwatch.StartNew();
            var test = Time("Latency", "SELECT 1", maxSecondsByTest, numQueries);
            return new DatabaseBenchmarkDiagnosticsResult { Tests = new List<DatabaseBenchmarkTestResult> { test }, Success = test.Error == null, ElapsedMs = watch.Elapsed.TotalMilliseconds };
        }

        private static DatabaseBenchmarkTestResult Time(string name, string query, int maxSeconds, int maxIterations)
        {
            var result = new DatabaseBenchmarkTestResult { Name = name };
            var times = new List<double>();
            var total = Stopwatch.StartNew();
            try
            {
                using (var provider = CDataServiceFactory.getDatabaseFactory().createDataProvider())
                {
                    while (times.Count < Math.Max(1, maxIterations) && total.Elapsed.TotalSeconds < Math.Max(1, maxSeconds))
                    {
                        var one = Stopwatch.StartNew();
                        provider.RunQuery(query, name);
                        times.Add(one.Elapsed.TotalMilliseconds);
                    }
                }
            }
            catch (Exception e)
            {
                result.Error = e.Message;
            }
            result.Iterations = times.Count;
            result.TotalMs = times.Sum();
            result.AverageMs = times.Count == 0 ? 0 : times.Average();
            result.MinMs = times.Count == 0 ? 0 : times.Min();
            result.MaxMs = times.Count == 0 ? 0 : times.Max();
            return result;
        }
    }
}

// Stand-in for the missing product library PrireNor.Defs.HealthCheck.Implementation: the health-check
// handler. It asks its collectors for their modules, finds each module's test methods (marked with
// HealthCheckTestMethodAttribute) and runs them, reporting each test's data, error and time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using PrireNor.Defs.HealthCheck.Definitions;
using PrireNor.Defs.HealthCheck.Elements;
using PrireNor.Defs.HealthCheck.Interfaces;
using Prirenor.Injection.Attributes;

namespace PrireNor.Defs.HealthCheck.Implementation
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class HealthCheckManagerHandler : IHealthCheckManagerHandler
    {
        private readonly object _lock = new object();
        private readonly List<IHealthCheckCollector> _collectors = new List<IHealthCheckCollector>();

        public void AddCollectors(IHealthCheckCollector[] collectors)
        {
            lock (_lock)
            {
                foreach (var collector in collectors ?? new IHealthCheckCollector[0])
                {
                    if (collector == null) continue;
                    var index = _collectors.FindIndex(c => c.GetType() == collector.GetType());
                    if (index >= 0) _collectors[index] = collector;
                    else _collectors.Add(collector);
                }
            }
        }

        private List<IHealthCheckBaseModule> Modules()
        {
            List<IHealthCheckCollector> collectors;
            lock (_lock)
            {
                collectors = _collectors.ToList();
            }
            return collectors.SelectMany(c => c.RegisterModules() ?? Enumerable.Empty<IHealthCheckBaseModule>()).ToList();
        }

        private static List<KeyValuePair<MethodInfo, HealthCheckTestMethodAttribute>> Tests(IHealthCheckBaseModule module)
        {
            return module.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Select(m => new KeyValuePair<MethodInfo, HealthCheckTestMethodAttribute>(m, m.GetCustomAttribute<HealthCheckTestMethodAttribute>()))
                .Where(p => p.Value != null)
                .ToList();
        }

        public List<HealthCheckTestDescriptor> DiscoverTests()
        {
            return Modules().SelectMany(module => Tests(module).Select(test => new HealthCheckTestDescriptor
            {
                ModuleId = module.Id,
                ModuleName = module.Name,
                Id = test.Value.Id,
                Name = test.Value.Name,
                Description = test.Value.Description,
                Architecture = test.Value.Architecture.ToString(),
                Scope = test.Value.Scope.ToString()
            })).ToList();
        }

        public List<HealthCheckTestOutcome> RunTest(HealthCheckTestPayload payload)
        {
            var modules = Modules();
            var hcParams = new HealthCheckParams(payload.Params);
            var outcomes = new List<HealthCheckTestOutcome>();
            foreach (var request in payload.Modules ?? new List<HealthCheckModulePayload>())
            {
                var module = modules.FirstOrDefault(m => string.Equals(m.Id, request?.Id, StringComparison.OrdinalIgnoreCase));
                if (module == null)
                {
                    outcomes.Add(NotFound(request?.Id, null));
                    continue;
                }
                var tests = Tests(module);
                var wanted = request.Tests == null || request.Tests.Count == 0
                    ? tests
                    : request.Tests.Select(name => tests.FirstOrDefault(t => string.Equals(t.Value.Id, name, StringComparison.OrdinalIgnoreCase)
                                                                          || string.Equals(t.Value.Name, name, StringComparison.OrdinalIgnoreCase))).ToList();
                for (var i = 0; i < wanted.Count; i++)
                {
                    outcomes.Add(wanted[i].Key == null ? NotFound(module.Id, request.Tests[i]) : Run(module, wanted[i], hcParams));
                }
            }
            return outcomes;
        }

        public List<HealthCheckTestOutcome> RunAll()
        {
            var hcParams = new HealthCheckParams();
            return Modules().SelectMany(module => Tests(module).Select(test => Run(module, test, hcParams))).ToList();
        }

        public List<HealthCheckTestOutcome> RunModules(List<string> modules)
        {
            return RunTest(new HealthCheckTestPayload
            {
                Modules = (modules ?? new List<string>()).Select(id => new HealthCheckModulePayload { Id = id }).ToList()
            });
        }

        private static HealthCheckTestOutcome NotFound(string moduleId, string test)
        {
            return new HealthCheckTestOutcome
            {
                ModuleId = moduleId,
                TestName = test,
                Status = "NOT_FOUND",
                Error = test == null ? "No module '" + moduleId + "'" : "No test '" + test + "' in module '" + moduleId + "'"
            };
        }

        private static HealthCheckTestOutcome Run(IHealthCheckBaseModule module, KeyValuePair<MethodInfo, HealthCheckTestMethodAttribute> test, HealthCheckParams hcParams)
        {
            var outcome = new HealthCheckTestOutcome { ModuleId = module.Id, TestId = test.Value.Id, TestName = test.Value.Name };
            var watch = Stopwatch.StartNew();
            try
            {
                if (!module.Prepared)
                {
                    module.PrepareModule();
                }
                var result = (HealthCheckResult)test.Key.Invoke(module, new object[] { hcParams });
                outcome.Data = result?.Data ?? new Dictionary<string, object>();
                outcome.Status = "OK";
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                outcome.Status = "ERROR";
                outcome.Error = error.Message;
            }
            outcome.ElapsedMs = watch.ElapsedMilliseconds;
            return outcome;
        }
    }
}

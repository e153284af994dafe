/*
 * Serves diagnostics under api/Diagnostics: it reads and writes the diagnostic settings JSON, and
 * it runs a service health check that is built fresh on each request. The health build first finds
 * the current environment by matching metadata environment names against the configured
 * environment type. It then adds SMTP and upload-folder tests, one SOAP or REST availability test
 * per catalog interface URL for that environment, and one pass or fail entry per provider after
 * trying to open and close its connection. CreateAnalyzerFromDatabase only assembles the tests;
 * callers run them with Analyze, and DiagnosticsRestController reuses it as well.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using Prirenor.Catalog.Interfaces;
using Prirenor.Diagnostics.Collector;
using Prirenor.Diagnostics.Collector.Health;
using PrireNor.EntityManager.Interfaces.CustomSource;
using PrireNor.EntityManager;
using Prirenor.Metadata;
using Prirenor.Metadata.Assembly;
using Prirenor.Metadata.Configuration;
using Prirenor.Metadata.Configuration.Environment;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Provider;
using Prirenor.Settings.Configuration;
using Newtonsoft.Json.Linq;
using Environment = Prirenor.Metadata.Configuration.Environment.Environment;

namespace PrivaTo.Rest.Controllers.Diagnostics
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Diagnostics")]
    public class DiagnosticsController : ApiController
    {
        #region Variables
        /// <summary>
        /// Set once by the constructor: _mdManager supplies environment, provider and assembly
        /// metadata, _prirenorInfo supplies the configured environment type, and _catalogServices
        /// answers the interface catalog query.
        /// </summary>
        IMetadataManager _mdManager;
        IPrirenorInfoManager _prirenorInfo;
        private ICatalogQLClientServices _catalogServices;

        #endregion Variables
        #region Constructor

        public DiagnosticsController(IMetadataManager metadataManager, ICatalogQLClientServices catalogServices, IPrirenorInfoManager prirenorInfoManager)
        {
            _mdManager = metadataManager;
            _prirenorInfo = prirenorInfoManager;
            _catalogServices = catalogServices;
        }

        #endregion Constructor

        [HttpGet]
        [Route("GetSettings")]
        [AllowAnonymous]
        public JObject GetSettings()
        {
            // The settings come back as a JSON string; parsing them into a JObject makes Web API
            // emit a JSON object rather than a quoted string, and text that is not valid JSON
            // throws here.
            JObject result = JObject.Parse(PrirenorDiagnostics.GetSettings());

            return result;
        }

        [HttpPost]
        [Route("UpdateSettings")]
        [AllowAnonymous]
        public JObject UpdateSettings([FromBody] string diagSettings)
        {
            // The body is parsed before anything is stored, so non-JSON input throws before
            // UpdateSettings is reached; ToString then writes the parsed object back out as
            // indented JSON text.
            JObject newSettings = JObject.Parse(diagSettings);
            HttpContext.Current.Response.Headers.Add("Access-Control-Allow-Headers", "Access-Control-Allow-Headers, Access-Control-Allow-Origin");
            JObject response = new JObject();
            PrirenorDiagnostics.UpdateSettings(newSettings.ToString());
            // Once UpdateSettings returns, the reply is always {"result":"succeed"}; a failure
            // shows up as an exception, not as a different result value.
            response.Add("result", "succeed");
            return response;
        }

        /// <summary>
        /// Get the current environment
        /// </summary>
        /// <returns>
        /// The current environment
        /// </returns>
        private Environment GetCurrentEnvironmentInfo()
        {
            // Every environment list of every EnvironmentObject is scanned in enumeration order,
            // and the first name that matches is returned.
            foreach (var environmentConfigObj in _mdManager.GetAll<EnvironmentObject>(LoadType.FullLoad))
            {
                var envs = environmentConfigObj.Environments;
                foreach (var environment in envs)
                {
                    // The comparison ignores case, so an environment named Production matches a
                    // configured value of "production".
                    if (string.Equals(environment.EnvironmentName.ToString(), _prirenorInfo.GetValue(PrirenorInfoKeys.PrirenorEnvironmentType), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return environment;
                    }
                }
            }
            // This is reached only when no environment matches, and it makes the whole health
            // build fail.
            throw new Exception("No current environment found.");
        }

        /// <summary>
        /// Create the analyzer from the database to know the current tests
        /// </summary>
        /// <returns>
        /// A object with the avilability tests configured
        /// </returns>
        internal HealthAnalyzer CreateAnalyzerFromDatabase()
        {
            //configuring alayzer with basic tests
            var analyzer = new HealthAnalyzer();

            // This must come first, because the SMTP test uses its server and the interface and
            // provider filters below compare against its name.
            var currentEnvironment = GetCurrentEnvironmentInfo();

            analyzer.AddTest(new SmtpAvailabilityTest(currentEnvironment.Params.SmtpServer));
            string uploadPath = Prirenor.Settings.CSettingsFactory.Settings["UploadPath"];
            analyzer.AddTest(new FileSystemTest(uploadPath));

            #region Object Services

            // The query asks for every Interface with its InterfaceEnvironment children; each
            // result row carries "content" as a JSON string and "children" as an array.
            string query =
                    @"{""select"":[{""type"":""Interface"",""data"":""*"" , ""children"":[{ ""type"":""InterfaceEnvironment"" , ""data"":""*"" }] }] }";

            var jqueryresult = JArray.Parse(_catalogServices.QueryJson(query));

            foreach (var itrc in jqueryresult)
            {
                // The row's content is itself a JSON string, so it is parsed a second time to read
                // interfacetype.
                JObject itrCont = JObject.Parse((itrc["content"]).Value<string>());
                // Interfaces with no environment child get no test, and only the first child's
                // environments are read.
                if (itrc["children"].Value<JArray>().Count > 0)
                {
                    var interfaceaenv = JObject.Parse(((JObject)itrc["children"].Value<JArray>()[0])["content"].Value<string>())["environments"];
                    foreach (var env in interfaceaenv)
                    {
                        if (string.Equals(env["environmenttype"].Value<string>(), currentEnvironment.EnvironmentName.ToString(), StringComparison.InvariantCultureIgnoreCase)
                            )
                        {
                            var url = env["url"].Value<string>();
                            if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                            {
                                // The match is exact and case-sensitive: only "Soap" gets the web
                                // service test that calls "testMethod", and any other value,
                                // including "soap", gets the REST test.
                                if (itrCont["interfacetype"].Value<string>() == "Soap")
                                {
                                    analyzer.AddTest(new WebServiceAvilabilityTest(url, "testMethod"));
                                }
                                else
                                {
                                    analyzer.AddTest(new RestServiceAvilabilityTest(url, ""));
                                }

                            }
                        }// aqui lo agrega si el environmente del md coincide con el current
                    }

                }
            }

            #endregion

            //Provider services
            #region Provider services
            var allProvidersInTenant = _mdManager.GetAll<Provider>(LoadType.FullLoad);
            // The provider metadata lookups below run between RegisterOperationCache and
            // UnregisterOperationCache.
            PrireNor.Cache.CCacheManager.RegisterOperationCache();
            foreach (Provider provider in allProvidersInTenant)
            {
                // This lookup stays outside the try because the catch block needs
                // assemblyClass.DisplayName; a failure here ends the whole health build instead of
                // recording a failed provider.
                AssemblyClass assemblyClass = _mdManager.GetById<AssemblyClass>(provider.Class, LoadType.FullLoad);

                try
                {
                    // A null ParentId throws when Value is read; the catch turns that into a
                    // failed provider entry.
                    Prirenor.Metadata.Assembly.Assembly assembly = _mdManager.GetById<Prirenor.Metadata.Assembly.Assembly>(assemblyClass.ParentId.Value, LoadType.FullLoad);
                    var hashCustoms = new HybridDictionary();
                    // First throws when the provider has no settings for the current environment,
                    // and Add throws on a duplicate custom key; both become a failed entry.
                    foreach (var customSetting in provider.Environments.First(e => e.EnvironmentName == currentEnvironment.EnvironmentName).Customs)
                    {
                        hashCustoms.Add(customSetting.Key, customSetting.Value);
                    }
                    ICustomProviderDA customProviderDA = CEntityAssemblyManager.GetCustomProviderDAClass(provider, assembly, assemblyClass, hashCustoms);
                    // Opening and then closing the connection is the actual probe, so the provider
                    // passes only if both calls return normally.
                    customProviderDA.OpenConnection();
                    customProviderDA.CloseConnection();
                    analyzer.AddTest(new GenericAvailabilityTest("PROVIDER", "Name:" + provider.DisplayName + " Metadata:ClassName:" + assemblyClass.DisplayName, true));
                }
                catch (Exception)
                {
                    analyzer.AddTest(new GenericAvailabilityTest("PROVIDER", "Name:" + provider.DisplayName + " Metadata:ClassName:" + assemblyClass.DisplayName, false));
                }

            }
            PrireNor.Cache.CCacheManager.UnregisterOperationCache();
            #endregion


            // The tests have not run yet; ServiceHealth and DiagnosticsRestController call Analyze
            // on this result.
            return analyzer;
        }
        /// <summary>
        /// Execute avilability test tests
        /// </summary>
        /// <returns>Test results</returns>
        [HttpGet]
        [Route("ServiceHealth")]
        [AllowAnonymous]
        public JObject ServiceHealth()
        {
        
            HttpContext.Current.Response.Headers.Add("Access-Control-Allow-Headers", "Access-Control-Allow-Headers, Access-Control-Allow-Origin");
            JObject response = new JObject();
            // The analyzer is rebuilt and run on every request, so each call queries metadata and
            // probes every service again.
            var analyzerresult = CreateAnalyzerFromDatabase().Analyze();

            response.Add("result", "succeed");
            response.Add("data", JArray.FromObject(analyzerresult));

            return response;
        }
        private void EventLogWriteTest()
        {
            PrireNor.Rules.CRuleEngine.evalRule(System.Guid.Empty, 1, "", null);
        }
        [HttpGet]
        [Route("TestEventLog")]
        [AllowAnonymous]
        public JObject TestEventLog()
        {
            // This always returns an empty object; an exception from the rule call propagates to
            // the caller.
            EventLogWriteTest(); return new JObject();
        }

    }
}

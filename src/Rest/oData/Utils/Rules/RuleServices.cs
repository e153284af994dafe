/*
 * Exposes library business rules as JSON: it lists them, describes one, and runs one by id. Rules
 * are read through the metadata manager together with the cache manager. The rule parameters
 * service turns the parameters into typed values, and the rule manager runs the rule without a
 * context. Results are wrapped in a JObject with a success flag. JSON return types are parsed into
 * JSON tokens, other return types are converted to the matching System type, and any failure while
 * running becomes a success false object instead of an exception.
 */
namespace PrivaTo.Rest.oData.Utils.Rules
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Prirenor.Injection.Attributes;
    using Prirenor.Interfaces.MetadataManager;
    using Prirenor.Metadata;
    using Prirenor.Metadata.BusinessRules;
    using Prirenor.Metadata.Cache;
    using Prirenor.Metadata.Interfaces;

    using PrireNor.Web.Interfaces.BusinessRules;
    using PrivaTo.Rest.oData.Utils.Utils;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class RuleServices : IRuleServices
    {
        private readonly IMetadataManager _metadataManager;
        private readonly ICacheManager _cacheManager;
        private readonly IRuleManager _ruleManager;
        private readonly IRuleParametersService _ruleParametersService;

        public RuleServices(IMetadataManager metadataManager, ICacheManager cacheManager, IRuleManager ruleManager, IRuleParametersService ruleParametersService)
        {
            _metadataManager = metadataManager;
            _cacheManager = cacheManager;
            _ruleManager = ruleManager;
            _ruleParametersService = ruleParametersService;
        }

        public JArray GetLibraryRules()
        {
            var rules = new JArray();
            var ruleLibs = _metadataManager.GetRuleByType(RuleType.Library);
            // Adding a sequence to a JArray appends each item, so the result is a flat array with
            // one object per library rule.
            rules.Add(ruleLibs.Select(r => GetRuleJObject(r)));
            return rules;
        }

        public JObject GetLibraryRule(Guid ruleId)
        {
            var rule = _metadataManager.GetRuleById(ruleId, _cacheManager);
            return GetRuleJObject(rule);
        }

        public JObject ExecuteRule(Guid ruleId, JArray parameters)
        {
            // Every exception is caught here, whether from lookup, parameter conversion, execution
            // or building the response, so callers only ever see the success flag.
            try
            {
                var rule = _metadataManager.GetRuleById(ruleId, _cacheManager);
                var ruleParameters = _ruleParametersService.GetRuleParametersValues(rule, parameters);
                var ruleResult = _ruleManager.ProcessLibraryRuleWithNoContext(rule.CatalogName, rule.Family.CatalogName, ruleParameters);
                return BuildSuccessResponse(rule, ruleResult);
            }
            catch (Exception exception)
            {
                // The message joins the outer message and the first inner message, e.g. "Error:
                // Input string was not in a correct format."; deeper inner exceptions are not
                // included.
                var exceptionMessage = exception.Message;
                if (exception.InnerException != null)
                {
                    exceptionMessage += ": " + exception.InnerException.Message;
                }
                // The failure object has the keys success, message and response, while the success
                // object has success, error and response.
                return JObject.FromObject(new
                {
                    success = false,
                    message = exceptionMessage,
                    response = ""
                });
            }
        }

        private JObject BuildSuccessResponse(Rule rule, object ruleResult)
        {
            var response = JObject.FromObject(new
            {
                success = true,
                error = string.Empty
            });
            if (rule.ReturnType == RuleDataType.Json)
            {
                AddAsJson(response, ruleResult);
            }
            else
            {
                // Return type names are mapped to System types through GetParameterType, e.g. Int
                // becomes System.Int32, while names such as String or Decimal are used as they
                // are.
                var parameterType = _ruleParametersService.GetParameterType(rule.ReturnType.ToString());
                response.Add("response", new JValue(Convert.ChangeType(ruleResult, Type.GetType("System." + parameterType))));
            }
            return response;
        }

        private void AddAsJson(JObject response, object ruleResult)
        {
            try
            {
                // A Hashtable is serialized to a JSON string first, so it goes through the same
                // string parsing below.
                if (ruleResult is Hashtable)
                {
                    ruleResult = JsonConvert.SerializeObject(ruleResult);
                }
                if (ruleResult is string)
                {
                    // Only the first character decides: text starting with [ is parsed as an
                    // array, text starting with { as an object, and anything else is kept as a
                    // plain string value.
                    if (ruleResult.ToString().StartsWith("["))
                    {
                        response.Add("response", JArray.Parse(ruleResult.ToString()));
                    }
                    else if (ruleResult.ToString().StartsWith("{"))
                    {
                        response.Add("response", JObject.Parse(ruleResult.ToString()));
                    }
                    else
                    {
                        response.Add("response", new JValue(ruleResult));
                    }
                }
                else if (ruleResult is JObject)
                {
                    response.Add("response", (JObject)ruleResult);
                }
                else if (ruleResult is JArray)
                {
                    response.Add("response", (JArray)ruleResult);
                }
                else
                {
                    response.Add("response", new JValue(ruleResult));
                }
            }
            catch
            {
                // If parsing fails, the raw result is stored instead; after a Hashtable this raw
                // result is its JSON string.
                response.Add("response", new JValue(ruleResult));
            }
        }

        private JObject GetRuleJObject(Rule rule)
        {
            // CatalogName is read through a cast to MetadataObjectAdapter, so the rule must be of
            // that type or the cast throws.
            return JObject.FromObject(new
            {
                id = rule.Id,
                catalogName = ((MetadataObjectAdapter)rule).CatalogName,
                displayName = rule.DisplayName,
                description = rule.Description,
                parameters = GetRuleParameters(rule.Params),
                returnType = rule.ReturnType.ToString()
            });
        }

        private object GetRuleParameters(List<Param> ruleParams)
        {
            var parameters = new JArray();
            foreach (var p in ruleParams)
            {
                // The parameter named Me is left out of the description, so clients see only the
                // parameters they pass.
                if (p.Name != "Me")
                {
                    parameters.Add(JObject.FromObject(new
                    {
                        name = p.Name,
                        description = p.Description,
                        type = p.Type.ToString()
                    }));
                }
            }

            return parameters;
        }
    }
}

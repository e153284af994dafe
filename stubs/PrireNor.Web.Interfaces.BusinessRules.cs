// Stand-in for the missing product library PrireNor.Web.Interfaces.BusinessRules: the rule manager that runs
// a library rule. The stand-in engine computes each seed rule's operation from the values given: sum adds
// the numeric values, concat joins the texts with a space, json returns the values as a JSON object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata;

namespace PrireNor.Web.Interfaces.BusinessRules
{
    public partial interface IRuleManager
    {
        /// <summary>Runs the library rule (catalog name, family name) with the positional values; slot 0 is the
        /// context object (null here).</summary>
        object ProcessLibraryRuleWithNoContext(string ruleName, string familyName, object[] parameters);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class RuleManager : IRuleManager
    {
        public object ProcessLibraryRuleWithNoContext(string ruleName, string familyName, object[] parameters)
        {
            var rule = Stubs.MetadataStore.All<Rule>().FirstOrDefault(r =>
                string.Equals(r.CatalogName, ruleName, StringComparison.OrdinalIgnoreCase)
                && (familyName == null || string.Equals(r.Family?.CatalogName, familyName, StringComparison.OrdinalIgnoreCase)));
            if (rule == null)
            {
                throw new KeyNotFoundException("The rule '" + ruleName + "' does not exist in the library '" + familyName + "'");
            }

            var values = (parameters ?? new object[0]).Skip(1).ToList();
            switch ((rule.Operation ?? string.Empty).ToLowerInvariant())
            {
                case "sum":
                    return values.Where(v => v != null).Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                case "concat":
                    return string.Join(" ", values.Where(v => v != null).Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
                case "json":
                    var result = new JObject();
                    for (var i = 0; i < values.Count; i++)
                    {
                        var name = i + 1 < rule.Params.Count ? rule.Params[i + 1].Name : "p" + (i + 1);
                        result[name] = values[i] == null ? JValue.CreateNull() : JToken.FromObject(values[i]);
                    }

                    return result.ToString(Newtonsoft.Json.Formatting.None);
                default:
                    throw new InvalidOperationException("The rule '" + ruleName + "' has no operation the stand-in engine runs");
            }
        }
    }
}

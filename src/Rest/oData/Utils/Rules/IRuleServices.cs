/*
 * Rule library contract: list rules as a JArray, fetch one by Guid, or execute one with JArray
 * parameters.
 */
using Newtonsoft.Json.Linq;
using System;

namespace PrivaTo.Rest.oData.Utils.Rules
{
    public interface IRuleServices
    {
        JArray GetLibraryRules();

        JObject GetLibraryRule(Guid ruleId);

        JObject ExecuteRule(Guid ruleId, JArray parameters);
    }   
}

/*
 * Turns the JSON parameters of a rule call into the object array that the rule manager receives.
 * Slot 0 is always null and parameter n goes to slot n, so two parameters give an array of three,
 * and a null or empty array gives just [null]. Each parameter must be a JSON object with a value
 * key. Its type comes from its own type field, or otherwise from the rule's declared parameter at
 * the same index, and Convert.ChangeType converts the string value to that type.
 */
namespace PrivaTo.Rest.oData.Utils.Utils
{
    using System;

    using Prirenor.Injection.Attributes;
    using Prirenor.Metadata;
    using Newtonsoft.Json.Linq;

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]

    public class RuleParametersService : IRuleParametersService
    {
        public object[] GetRuleParametersValues(Rule rule, JArray parameters)
        {
            var ruleParametersNumber = (parameters != null) && (parameters.Count > 0) ? parameters.Count + 1 : 1;
            var ruleParametersValues = new object[ruleParametersNumber];
            ruleParametersValues[0] = null;
            if (ruleParametersNumber > 1)
            {
                // Example: [{"value":"3","type":"Int"}] gives [null, 3], with 3 as an Int32.
                for (int i = 1; i <= parameters.Count; i++)
                {
                    var parameterAsJObject = (JObject)parameters[i - 1];
                    if (parameterAsJObject["value"] is null)
                    {
                        // The number in the message is 1-based, matching the slot index.
                        throw new ApplicationException(string.Format("parameter {0} value expected", i));
                    }

                    object parameterValue = parameterAsJObject["value"].ToString();
                    if (parameterAsJObject["type"] != null)
                    {
                        var parameterType = GetParameterType(parameterAsJObject["type"].ToString());
                        parameterValue = Convert.ChangeType(parameterValue, Type.GetType("System." + parameterType));
                    }
                    else
                    {
                        var parameterType = GetParameterType(rule.Params[i].Type.ToString());
                        parameterValue = Convert.ChangeType(parameterValue, Type.GetType("System." + parameterType));
                    }

                    ruleParametersValues[i] = parameterValue;
                }
            }
            return ruleParametersValues;
        }

        /// <summary>
        /// Only Int needs renaming to match a System type name; every other name is passed through
        /// unchanged.
        /// </summary>
        public string GetParameterType(string type)
        {
            if (type == "Int")
            {
                return "Int32";
            }
            return type;
        }
    }
}

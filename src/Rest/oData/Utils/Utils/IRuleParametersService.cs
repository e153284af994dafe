/*
 * Builds an object array of values for a Rule from JArray parameters, and maps one type string to
 * another.
 */
using Prirenor.Metadata;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData.Utils.Utils
{
    public interface IRuleParametersService
    {
        object[] GetRuleParametersValues(Rule rule, JArray parameters);

        string GetParameterType(string type);
    }
}

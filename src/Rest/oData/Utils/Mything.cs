/*
 * Delegate type for a parameterless method that returns a JObject.
 */
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData.Utils
{
    internal delegate JObject Mything();
}

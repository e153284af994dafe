// Stand-in for the missing product library PrireNor.Defs.Entities: the namespace the project's files import; the types it
// holds join here as their callers are brought into the build.
namespace PrireNor.Defs.Entities
{
    /// <summary>Names this namespace for the files that import it (no type of it is used yet).</summary>
    internal static partial class ODataNamespaceMarker
    {
    }
}

namespace PrireNor.Defs.Entities
{
    /// <summary>Text helpers.</summary>
    public static partial class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}

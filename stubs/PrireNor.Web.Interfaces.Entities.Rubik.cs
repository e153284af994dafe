// Stand-in for the missing product library PrireNor.Web.Interfaces.Entities.Rubik: the namespace the project's files import; the types it
// holds join here as their callers are brought into the build.
namespace PrireNor.Web.Interfaces.Entities.Rubik
{
    /// <summary>Names this namespace for the files that import it (no type of it is used yet).</summary>
    internal static partial class ODataNamespaceMarker
    {
    }
}

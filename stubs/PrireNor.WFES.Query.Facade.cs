// Stand-in for the missing product library PrireNor.WFES.Query.Facade: the namespace the project's files import; the types it
// holds join here as their callers are brought into the build.
namespace PrireNor.WFES.Query.Facade
{
    /// <summary>Names this namespace for the files that import it (no type of it is used yet).</summary>
    internal static partial class ODataNamespaceMarker
    {
    }
}

// CultureInformation lives in PrireNor.WFES.Query: SitesController imports only that namespace, the
// other callers both.

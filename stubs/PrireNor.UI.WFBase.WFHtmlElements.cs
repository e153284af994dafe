// Stand-in for the missing product library PrireNor.UI.WFBase.WFHtmlElements: nothing of it is used yet; the namespace is
// declared for the files that import it.
namespace PrireNor.UI.WFBase.WFHtmlElements
{
    /// <summary>Names this namespace for the files that import it (no type of it is used yet).</summary>
    internal static partial class NamespaceMarker
    {
    }
}

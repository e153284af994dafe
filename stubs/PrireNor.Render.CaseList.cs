// Stand-in for the missing product library PrireNor.Render.CaseList: the namespace the project's files import; the types it
// holds join here as their callers are brought into the build.
namespace PrireNor.Render.CaseList
{
    /// <summary>Names this namespace for the files that import it (no type of it is used yet).</summary>
    internal static partial class ODataNamespaceMarker
    {
    }
}

namespace PrireNor.Render.CaseList
{
    /// <summary>The captions of the case-list columns.</summary>
    public static partial class CCaseList
    {
        /// <summary>The caption of a column (its key with the words split: "SOLUTIONDATE" stays upper case, "CaseNumber" becomes "Case Number").</summary>
        public static string GetColumnCaption(string columnKey)
        {
            if (string.IsNullOrEmpty(columnKey))
            {
                return string.Empty;
            }

            return System.Text.RegularExpressions.Regex.Replace(columnKey, "(?<=[a-z])(?=[A-Z])", " ");
        }
    }
}

// Stand-in for the missing product library PrireNor.UI.WFActions.ListDetail: the modes of the
// list/detail pages.
namespace PrireNor.UI.WFActions.ListDetail
{
    public enum ListDetailAction
    {
        /// <summary>A list of cases (or rows).</summary>
        List,
        /// <summary>The form of one case (or row).</summary>
        Detail
    }
}

// Stand-in for the missing product library PrireNor.UI.Controls: the site's own web controls (a
// drop-down list of tree items).
using System.Web.UI.WebControls;

namespace PrireNor.UI.Controls
{
    /// <summary>A drop-down list of the items of a tree (positions, locations); a plain DropDownList.</summary>
    public partial class CTreeDropDown : DropDownList
    {
    }
}

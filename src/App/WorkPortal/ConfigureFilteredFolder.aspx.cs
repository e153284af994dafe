using System.Web;
using System.Web.UI;

using PrireNor.UI.WFBiz.WorkPortal;

namespace PrivaTo.App.WorkPortal
{
    public partial class ConfigureFilteredFolder : CWPConfigureFilteredFolter
    {
    }
}

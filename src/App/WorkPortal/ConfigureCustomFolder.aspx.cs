using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


using PrireNor.UI.WFBiz.WorkPortal;

namespace PrivaTo.App.WorkPortal
{
    public partial class ConfigureCustomFolder : CWPConfigureCustomFolter
    {
    }
}

using PrireNor.Interop.WindowsDialogs;
using PrireNor.UI.Admin;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;
using PrireNor.VisualDev;
using PrireNor.Widgets.System.Xml;
using System.Web.UI.HtmlControls;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Descripción breve de GetUser.
    /// </summary>
    public class GetUser : PrireNor.UI.WFBiz.CAdminUser
    {		
    }
}

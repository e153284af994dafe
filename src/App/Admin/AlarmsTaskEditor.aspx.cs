using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;
using PrireNor.UI.Admin;
using PrireNor.VisualDev;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Summary description for AlarmsTaskEditor.
    /// </summary>
    public class AlarmsTaskEditor : CAlarmTaskAdmin
    {
    }
}

/*
 * Code-behind whose logic comes from CAsynchWorkitemLog; it declares only the form and three
 * labels, which ASP.NET assigns from markup controls with matching IDs.
 */
using PrireNor.UI.WFBiz;
using PrireNor.UI.WFBase;
using System.Web.UI.HtmlControls;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Summary description for AsynchWorkitemLog.
    /// </summary>
    public class AsynchWorkitemLog : CAsynchWorkitemLog
    {
        protected System.Web.UI.HtmlControls.HtmlForm Default;
        protected CLabel lblRadNumberName;
        protected CLabel lblProcessName;
        protected CLabel lblTaskName;
    }
}

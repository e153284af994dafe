using System.Web.UI.HtmlControls;


using PrireNor.UI.AJAX;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Displays the query  form.
    /// </summary>
    public class CasesMonitorDetail : PrireNor.UI.WFBiz.CCasesMonitorDetail
    {
        /// <summary>
        /// Form1 must match the form ID in the markup, because ASP.NET binds the declared field by
        /// that name.
        /// </summary>
        protected HtmlForm Form1;

        /// <summary>
        /// Default class constructor.
        /// </summary>
        public CasesMonitorDetail()
        {
        }
    }
}

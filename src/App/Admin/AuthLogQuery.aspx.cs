/*
 * Authentication log query page that only declares its form and label controls; all behavior comes
 * from the inherited CAuthLogQuery.
 */
using System.Web.UI.HtmlControls;
using PrireNor.UI.AJAX;
using PrireNor.UI;
using PrireNor.UI.WFBase;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Displays the query  form.
    /// </summary>
    public class AuthLogQuery : PrireNor.UI.WFBiz.CAuthLogQuery
    {
        /// <summary>
        /// ASP.NET binds these protected fields to server controls that have matching IDs.
        /// </summary>
        protected HtmlForm frm;
        protected CLabel lblHeader;
        protected CLabel lblDomain;
        protected CLabel lblUsername;
        protected CLabel lblEventType;
        protected CLabel lblEventSubType;

        /// <summary>
        /// Default class constructor.
        /// </summary>
        public AuthLogQuery()
        {
        }
    }
}

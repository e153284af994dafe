using PrireNor.UI.WFBiz;
using System.Web.UI.HtmlControls;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Summary description for AsynchDisabledWorkitems.
    /// </summary>
    public class AsynchDisabledWorkitems : CAsynchDisabledWorkitems
    {
        /// <summary>
        /// Form and header fields matching the markup's control IDs.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlForm Default;
        protected System.Web.UI.HtmlControls.HtmlGenericControl SpanHeader;
    }
}

/*
 * Code-behind with logic inherited from CAdminLicense; it declares the form, the header span, a
 * label and a buy button bound by markup ID.
 */
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;
using System.Web.UI.HtmlControls;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Descripción breve de Licenses.
    /// </summary>
    public class Licenses : PrireNor.UI.WFBiz.CAdminLicense
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl SpanHeader;
        protected PrireNor.UI.WFBase.CLabel CLabel2;
        protected PrireNor.UI.WFBase.CButton btnBuy;
    }
}

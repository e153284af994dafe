/*
 * Reuses the WorkPortal WPFolderDetail page under this namespace, adding only a form field.
 */
using PrireNor.UI.WFBiz.WorkPortal;

namespace PrivaTo.App.ListaDetalle
{
    public class WPFolderDetail : PrireNor.UI.WFBiz.WorkPortal.WPFolderDetail
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
    }
}

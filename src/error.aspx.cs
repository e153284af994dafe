/*
 * Declares the form, image and label controls that the general error page's markup binds to; all
 * page behaviour is inherited from CError.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PrireNor.UI.WFBiz;

namespace PrivaTo
{
    public class Error : CError
    {
        protected System.Web.UI.HtmlControls.HtmlForm error;
        protected System.Web.UI.WebControls.Image img1;
        protected PrireNor.UI.WFBase.CLabel CLabel3;
        protected PrireNor.UI.WFBase.CLabel CLabel4;
        protected PrireNor.UI.WFBase.CLabel CLabel2;
        protected PrireNor.UI.WFBase.CLabel CLabel5;
    }
}

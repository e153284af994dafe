/*
 * Exposes the letter-editing page as a class whose behaviour comes from CLetter; its constructor
 * adds nothing.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PrireNor.BL.Caseletter;
using PrireNor.UI.WFBiz;

namespace PrireNor.App.Cartas
{
    public class EditarCarta : CLetter
    {
        public EditarCarta()
        {

        }
    }
}

/*
 * List page whose behavior comes entirely from CListaDetalle, resolved through the PrivaTo.TP.UI
 * import.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrivaTo.TP.UI;

namespace PrivaTo.App.ListaDetalle 
{
    public class ListaItems : CListaDetalle
    {

    }
}

/*
 * Entity list page whose behavior comes entirely from CEntityListaDetalle.
 */
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.ListaDetalle
{
    public class EntityListaItems : CEntityListaDetalle
    {
    }
}

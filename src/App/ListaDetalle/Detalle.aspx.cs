/*
 * Adds nothing to CListaDetalle, whose GetMagicFormInstance returns a CMagicForm for this page.
 */
using PrivaTo.TP.UI;
using PrireNor.Render.Util;
using PrireNor.WorkPortal.ValueObject;

namespace PrivaTo.App.ListaDetalle
{
	public class Detalle : CListaDetalle
	{
	}
}

/*
 * Exposes one label to the inherited CInvalidSessionError page and attaches no events.
 */
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.ListaDetalle
{
	public class InvalidSessionError : CInvalidSessionError
	{
		protected CLabel CLabel1;
		private void InitializeComponent()
		{
		}
	}
}

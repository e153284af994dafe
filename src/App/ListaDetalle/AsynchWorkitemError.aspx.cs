/*
 * Exposes one label to the inherited CAsynchWorkitemError page. Its InitializeComponent is empty
 * and attaches no events.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.ListaDetalle
{
	public class AsynchWorkitemError : CAsynchWorkitemError
	{
		protected CLabel CLabel1;
		private void InitializeComponent()
		{
		}
	}
}

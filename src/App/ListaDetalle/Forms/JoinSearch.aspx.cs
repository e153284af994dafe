/*
 * Binds the search grid field to CJoinSearch. The empty InitializeComponent attaches no handlers.
 */
using System.Web.UI.WebControls;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.ListaDetalle.Forms
{
	public class JoinSearch : CJoinSearch
	{
		protected System.Web.UI.WebControls.DataGrid DataGridSearch;

		private void InitializeComponent()
		{
		}
	}
}

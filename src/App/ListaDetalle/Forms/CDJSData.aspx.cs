using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.ListaDetalle.Forms
{
	/// <summary>
	/// Document Page.
	///	Description: This class corresponds to the Document view.
	/// </summary>
	public class CDJSData : CCDJSData
	{
		/// <summary>
		/// Field name must match the form ID in the page markup.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlForm cdJSData;
	}
}

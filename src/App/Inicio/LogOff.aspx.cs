using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.Inicio
{
	/// <summary>
	/// <para>
	/// LogOff Processing Page.</para>
	///	<para>Description: This class corresponds to the logoff operation.</para>
	/// </summary>
	public class LogOff : CLogOff
	{
		/// <summary>
		/// LogOff behaviour is inherited; only the form is declared.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlForm Form1;	
	}
}

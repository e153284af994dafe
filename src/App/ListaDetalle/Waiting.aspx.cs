using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;
using PrireNor.UI.WFBase;

namespace PrivaTo.App.ListaDetalle
{
	/// <summary>
	/// <para>
	/// Waiting Processing Page.</para>
	///	<para>Description: This class is a web page which shows up after user requests a task from the inbox, while the system creates a new case.</para>
	/// </summary>
	public class Waiting : CWaiting
	{

		/// <summary>
		/// Labels bind to markup controls of the same IDs.
		/// </summary>
		protected CLabel lblProcessName;
		protected CLabel lblRadNumberName;
	}
}

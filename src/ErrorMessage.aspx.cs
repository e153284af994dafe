using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;

namespace PrivaTo
{
	/// <summary>
	/// <para>
	/// Error message.</para>
	///	<para>Description: This class corresponds to the error message page.</para>
	/// </summary>
	public class ErrorMessage : CErrorMessage
	{
		/// <summary>
		/// Other pages reach this one through ErrorMessage.aspx with an idError query value, for
		/// example 1002 for an unsupported database version.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
	}
}

using PrireNor.Defs;
using Prirenor.Injection;

namespace PrivaTo.TP.UI
{
	using PrireNor.UI.WFBase;
	using PrireNor.UI.WFBiz;


	/// <summary>
	/// Defines base functionally for magic form pages
	/// </summary>
	public class CMagicForm:PrireNor.UI.WFBiz.CMagicForm
	{
 
		/// <summary>
		/// Constructor
		/// </summary>
		public CMagicForm(PrireNor.UI.WFBiz.CSite PageContext):base(PageContext)
		{		
		}
	}
}

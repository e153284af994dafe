using System.Resources;

using PrireNor.UI.WFBase;
using PrireNor.WorkPortal.ValueObject;
using PrireNor.WorkPortal.ValueObject.GraphicAnalysis;
using PrireNor.Metadata;
using PrireNor.Defs.Base;
using PrireNor.UI.WFActions.ListDetail;
using PrireNor.UI.WFContainer.ColorSchemes.Container;

namespace PrivaTo.App.ListaDetalle
{
	/// <summary>
	///     Customized query page
	///     Add here additional functionality (as validations, protections)
	/// </summary>
	public class QueryForm : PrireNor.UI.WFBiz.CQuery
	{
		/// <summary>
		/// Adds nothing beyond the base query page.
		/// </summary>
		public QueryForm() : base()
		{
		}
	}
}

using System.Resources;

using PrireNor.UI.WFBase;
using PrireNor.WorkPortal.ValueObject;
using PrireNor.WorkPortal.ValueObject.GraphicAnalysis;
using PrireNor.Metadata;
using PrireNor.Defs.Base;

namespace PrivaTo.App.ListaDetalle.Forms
{
	/// <summary>
	///     Customized page to save queries
	///     Add here additional functionality (as validations, protections)
	/// </summary>
	public class SaveQuery : PrireNor.UI.WFBiz.CSaveQuery
	{
	}
}

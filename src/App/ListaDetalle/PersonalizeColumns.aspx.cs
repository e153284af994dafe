using System.Resources;

using PrireNor.UI.WFBase;
using PrireNor.WorkPortal.ValueObject;
using PrireNor.WorkPortal.ValueObject.GraphicAnalysis;
using PrireNor.Metadata;
using PrireNor.Defs.Base;

namespace PrivaTo.App.ListaDetalle
{
	/// <summary>
	///     Customized page to control users
	///     Add here additional functionality (as validations, protections)
	/// </summary>
	public class GetUsersAndGroups : PrireNor.UI.WFBiz.CSaveQueryUsersAndGroups
	{
	}
}

using PrireNor.UI.WFBase;

namespace PrivaTo.TP.UI
{
	public class CRadicar: PrireNor.UI.WFBiz.CRadicar
	{
		public CRadicar()
		{			
		}

		/// <summary>
		/// Create the CMagicForm instance.
		/// </summary>
		public override object GetMagicFormInstance()
		{
			// Supplies this project's CMagicForm, bound to this page, to the base class.
			return new CMagicForm (this);
		}	
	}
}

namespace PrivaTo.TP.UI
{
    /// <summary>
    /// Site-level subclass whose only change is to supply this project's CMagicForm to the base
    /// list/detail page.
    /// </summary>
    public class CListaDetalle : PrireNor.UI.WFBiz.CListaDetalle
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public CListaDetalle()
        {
        }

        /// <summary>
        /// Create the CMagicForm instance.
        /// </summary>
        public override object GetMagicFormInstance()
        {
            // Returned as object; callers cast it to the form type they expect.
            return new CMagicForm(this);
        }
    }
}

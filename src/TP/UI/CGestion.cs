using PrireNor.UI.WFBiz;
using PrireNor.UI.WFBase;
using PrireNor.Defs;

namespace PrivaTo.TP.UI 
{
    /// <summary>
    /// Summary description for CGestion.
    /// </summary>
    public class CGestion : PrireNor.UI.WFBiz.CGestion
    {
        /// <summary>
        /// Adds nothing to the base management page.
        /// </summary>
        public CGestion()
            : base()
        {
        }
    }
}

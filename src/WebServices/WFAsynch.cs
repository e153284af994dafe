using System.Web;
using System.Web.Services;



using PrireNor.Web.Services;

namespace PrivaTo.WebServices
{
    /// <summary>
    /// Summary description for wsWFAsynch
    /// </summary>
    public class WFAsynch : CWSAsynch
    {


    }
}

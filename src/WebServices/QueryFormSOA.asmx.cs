/*
 * Query service over CQuerySOAWrapper with no members of its own; the attributes only set service
 * metadata and Basic Profile 1.1 conformance.
 */
using System.ComponentModel;
using System.Web.Services;
using PrireNor.Web.Services;

namespace PrivaTo.WebServices{   

    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class QueryFormSOA : CQuerySOAWrapper
    {
    }
}

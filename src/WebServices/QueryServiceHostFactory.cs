using PrireNor.Web.Services.WCF;

namespace PrivaTo.WebServices
{
    ///Service Factory for custom creation
    public class QueryServiceHostFactory : PrirenorServiceHostFactoryBase<ISecureQuerySOA>
    {
    }
}

namespace PrivaTo.WebServices
{
    /// <summary>
    /// Summary description for SecureQuerySOA.
    /// </summary>
    public class SecureQuerySOA : PrireNor.Web.Services.CQuerySOAWrapper
    {
    }
}

// Stand-in for the missing product library PrireNor.Web.ServicesRest: the factory that ASP.NET asks
// for the REST host handlers (Web.config <handlers>/<httpHandlers> name it with the handler as its
// type argument). It builds the handler through its own (also non-public) constructor, giving the
// current HttpContext for an HttpContext parameter and the container's services for the others.
using System;
using System.Linq;
using System.Reflection;
using System.Web;

namespace PrireNor.Web.ServicesRest
{
    public partial class RestHandlerFactory<THandler> : IHttpHandlerFactory where THandler : IHttpHandler
    {
        public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            var container = Prirenor.DependencyInjector.ApplicationFactory.Instance.Container;
            var constructors = typeof(THandler)
                .GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(c => !c.IsPrivate)
                .OrderByDescending(c => c.GetParameters().Length);
            Exception last = null;
            foreach (var constructor in constructors)
            {
                object[] arguments;
                try
                {
                    arguments = constructor.GetParameters()
                        .Select(p => p.ParameterType == typeof(HttpContext) ? context : container.GetInstance(p.ParameterType))
                        .ToArray();
                }
                catch (Exception ex)
                {
                    last = ex;
                    continue;
                }
                try
                {
                    return (IHttpHandler)constructor.Invoke(arguments);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException ?? ex;
                }
            }
            throw new InvalidOperationException("No constructor of " + typeof(THandler).FullName + " can be served", last);
        }

        public void ReleaseHandler(IHttpHandler handler)
        {
        }
    }
}

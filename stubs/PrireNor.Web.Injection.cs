// Stand-in for the missing product library PrireNor.Web.Injection: the web application that the
// container builds, holding the Web API dependency resolver.
using System;
using System.Web.Http.Dependencies;

namespace PrireNor.Web.Injection
{
    public interface IRestApplication : IDisposable
    {
        IDependencyResolver Resolver { get; set; }
    }
}

// Stand-in for the missing product library PrireNor.Web.Services.WCF: maps a route to a web service
// file (.asmx), so that the service answers at an extensionless URL too.
using System.Web;
using System.Web.Routing;
using System.Linq;
using System.Web.Services.Protocols;

namespace PrireNor.Web.Services.WCF
{
    public static partial class RouteCollectionExtensions
    {
        public static Route MapServiceRoute(this RouteCollection routes, string name, string url, string virtualPath)
        {
            var route = new Route(url, new WebServiceRouteHandler(virtualPath));
            routes.Add(name, route);
            return route;
        }
    }

    public partial class WebServiceRouteHandler : IRouteHandler
    {
        private readonly string _virtualPath;

        public WebServiceRouteHandler(string virtualPath)
        {
            _virtualPath = virtualPath;
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            var context = HttpContext.Current;
            var virtualPath = MatchCase(context, _virtualPath);
            return new WebServiceHandlerFactory().GetHandler(context, context.Request.HttpMethod, virtualPath,
                context.Server.MapPath(virtualPath));
        }

        /// <summary>
        /// The virtual path as the files are named on disk: Windows hosts ignore the letter case of a
        /// path, so callers may write it in any case.
        /// </summary>
        private static string MatchCase(HttpContext context, string virtualPath)
        {
            var folder = context.Server.MapPath("~/");
            var result = "~";
            foreach (var segment in virtualPath.TrimStart('~', '/').Split('/'))
            {
                var match = System.IO.Directory.Exists(folder)
                    ? System.IO.Directory.GetFileSystemEntries(folder).Select(System.IO.Path.GetFileName)
                        .FirstOrDefault(name => string.Equals(name, segment, System.StringComparison.OrdinalIgnoreCase))
                    : null;
                result += "/" + (match ?? segment);
                folder = System.IO.Path.Combine(folder, match ?? segment);
            }
            return result;
        }
    }
}

namespace PrireNor.Web.Services.WCF
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Description;

    /// <summary>
    /// Builds the host of a WCF service (.svc Factory=) with one basic-HTTP endpoint for the contract
    /// T at the .svc address, and its WSDL (?wsdl).
    /// </summary>
    public partial class PrirenorServiceHostFactoryBase<T> : ServiceHostFactory
    {
        /// <summary>The service named by the .svc (Service=), hosted as below.</summary>
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            var serviceType = System.Web.Compilation.BuildManager.GetType(constructorString, true, false);
            return CreateServiceHost(serviceType, baseAddresses);
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            var host = new ServiceHost(serviceType, baseAddresses);
            host.AddServiceEndpoint(typeof(T), new BasicHttpBinding(), string.Empty);
            host.Description.Behaviors.Add(new UserCredentialsBehavior(typeof(T).Name));
            var metadata = host.Description.Behaviors.Find<ServiceMetadataBehavior>();
            if (metadata == null)
            {
                metadata = new ServiceMetadataBehavior();
                host.Description.Behaviors.Add(metadata);
            }
            metadata.HttpGetEnabled = true;
            var debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            if (debug != null)
            {
                debug.IncludeExceptionDetailInFaults = true;
            }
            return host;
        }
    }

    /// <summary>The cache service: removes cached values, lists a region's keys.</summary>
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public partial interface ISecureCacheSOA
    {
        /// <summary>Removes region/key from the global cache ("*" for all); the number removed.</summary>
        [OperationContract]
        int CleanUpCache(string region, string key);

        /// <summary>The keys cached in a region ("*" for every region, as region/key).</summary>
        [OperationContract]
        string[] GetCacheEntries(string region);
    }

    /// <summary>The entity manager: reads and saves the rows of an entity (as JSON).</summary>
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public partial interface ISecureEntityManagerSOA
    {
        [OperationContract]
        string GetEntityInstances(string entityName);

        [OperationContract]
        int SaveEntityInstance(string entityName, string instanceJson);
    }

    /// <summary>The query service: the cases of a process, by status (as JSON).</summary>
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public partial interface ISecureQuerySOA
    {
        [OperationContract]
        string QueryCases(string processName, string status);
    }

    /// <summary>The workflow engine: creates a case, reads a case (as JSON).</summary>
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public partial interface ISecureWorkflowEngineSOA
    {
        [OperationContract]
        string CreateCase(string processName, string userLogin);

        [OperationContract]
        string GetCaseInfo(int caseId);
    }
}

namespace PrireNor.Web.Services.WCF
{
    using System;
    using System.Collections.ObjectModel;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Text;

    /// <summary>
    /// Secures a WCF service through user credentials: each call must carry an HTTP Basic
    /// Authorization header ("domain\user" or "user", and the password) that the sign-in stand-in
    /// accepts; otherwise the call gets a SOAP fault.
    /// </summary>
    public partial class UserCredentialsBehavior : IServiceBehavior, IDispatchMessageInspector
    {
        private readonly string _contractName;

        /// <summary>Secures the endpoints of the named contract (not the WSDL).</summary>
        public UserCredentialsBehavior(string contractName)
        {
            _contractName = contractName;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (var dispatcher in serviceHostBase.ChannelDispatchers)
            {
                var channel = dispatcher as ChannelDispatcher;
                if (channel == null) continue;
                foreach (var endpoint in channel.Endpoints)
                {
                    if (endpoint.ContractName == _contractName)
                    {
                        endpoint.DispatchRuntime.MessageInspectors.Add(this);
                    }
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            object value;
            var http = request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out value) ? value as HttpRequestMessageProperty : null;
            var authorization = http?.Headers["Authorization"];
            if (!IsValid(authorization))
            {
                throw new FaultException("the user is not authenticated");
            }
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        /// <summary>True for a Basic header whose user and password the sign-in stand-in accepts.</summary>
        public static bool IsValid(string authorization)
        {
            if (string.IsNullOrEmpty(authorization) || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string keys;
            try
            {
                keys = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            var colon = keys.IndexOf(':');
            if (colon <= 0)
            {
                return false;
            }
            var name = keys.Substring(0, colon);
            var slash = name.IndexOf('\\');
            var domain = slash > 0 ? name.Substring(0, slash) : null;
            var login = slash > 0 ? name.Substring(slash + 1) : name;
            PrireNor.Organization.Users.UserRecord user;
            var response = PrireNor.Authentication.Service.AuthenticationService.CheckCredentials(domain, login, keys.Substring(colon + 1), out user);
            return response != null && response.IsAuthenticate;
        }
    }
}

/*
 * Configures Web API at startup. It resolves or builds the dependency injector, registers routes
 * once, adds the global authorization, error and culture filters, and sets up formatters with
 * camel-case JSON. A catalog task is started first and waited on last, so it runs alongside the
 * rest of the setup and Register does not return until it finishes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Batch;
using PrireNor.Util.Catalog;
using PrireNor.Web.Injection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Prirenor.Injection;
using PrivaTo.Rest;
using Prirenor.DA;
using Prirenor.DependencyInjector;
using PrireNor.Authentication.Service;
using static Prirenor.Injection.ServiceLocator;
using Prirenor.oData.Core.Routing;
using PrivaTo.Rest.Configuration.Error;
using PrivaTo.Rest.Configuration.Security;
using PrivaTo.Rest.Configuration.Security.Errors;
using PrivaTo.Rest.Configuration.Security.Rules;
using PrivaTo.Rest.Controllers.Diagnostics;

namespace PrivaTo.Rest.Configuration
{
    [ExcludeFromCodeCoverage]
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config, IRestApplication injector)
        {
            // A null injector is replaced by one built from the rest application builder, so
            // callers may pass null.
            injector = injector ?? ApplicationFactory.Instance
                .BuildApplication(new RestApplicationBuilder(new CConfiguration()), false);

            var enableCatalog3Async = CatalogHelper.EnableCatalog3Async();

            config.DependencyResolver = injector.Resolver;

            // Routes are added only to an empty table, so a second Register call does not map them
            // twice.
            if (!config.Routes.Any())
            {
                // Web API routes
                config.MapHttpAttributeRoutes(new AllowInheritRoutesProvider());

                // The batch endpoint at api/batch gets its own HttpServer over the same
                // configuration.
                config.Routes.MapHttpBatchRoute("batch", "api/batch", new DefaultHttpBatchHandler(new HttpServer(config)));
                config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional },
                constraints: null,
                handler: new MessageHandler404(config));
            }

            // Filters are added in this order, and the authorization filter takes its rules from
            // the shared RuleFactory instance.
            config.Filters.Add(
                new PrirenorAuthorizationFilter(
                    ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>.Service,
                    RuleFactory.GetInstance,
                    new ResponseError(new RuleTool(), new PrireNor.OAuth2.Errors.OAuth2ErrorResponse()),
                    new PrireNor.OAuth2.Errors.OAuth2ErrorResponse()
                    )
                );
            config.Filters.Add(new ErrorHandlerAttribute());
            config.Filters.Add(new PrirenorLoadUserCultureFilter(ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>.Service));

            // Remove the default XML formatter
            config.Formatters.Remove(config.Formatters.XmlFormatter);

            config.Formatters.Add(new TextMediaTypeFormatter());

            // Configure JSON as follows
            // load the format
            config.Formatters.OfType<System.Net.Http.Formatting.JsonMediaTypeFormatter>().First().SerializerSettings.ContractResolver
                                = new CamelCasePropertyNamesContractResolver();

            // Finalizes the configuration once routes, filters and formatters are in place.
            config.EnsureInitialized();

            // Wait blocks startup until the task completes and rethrows any failure wrapped in an
            // AggregateException.
            enableCatalog3Async.Wait();
        }

        public static JsonSerializerSettings Default
        {
            // A new instance is returned on every read, so changes one caller makes do not reach
            // others.
            get { return new JsonSerializerSettings(); }
        }
    }
}

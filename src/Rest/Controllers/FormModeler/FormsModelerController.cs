using PrireNor.Authentication.CustomAttributes;
using Prirenor.Metadata;
using PrivaTo.Rest.Controllers.FormModeler.Model;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using LanguageExt;
using static LanguageExt.Prelude;
using Newtonsoft.Json;
using System.Reflection;
using System.Net.Http;
using System.Collections.Generic;

namespace PrivaTo.Rest.Controllers.FormModeler
{
    /// <summary>
    /// Registered as the default IFormModelerFacade implementation, one instance per controller
    /// scope.
    /// </summary>
    [Prirenor.Injection.Attributes.DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.ControllerScope)]
    public class FormModelerFacade : IFormModelerFacade
    {
        private readonly Logic.IFormsModelerActionsFactory _modelerActionsMapFactory;

        public FormModelerFacade(Logic.IFormsModelerActionsFactory modelerActionsMapFactory)
        {
            _modelerActionsMapFactory = modelerActionsMapFactory;
        }

        /// <summary>
        /// The request's ActionType selects the implementation from the factory map, which then
        /// handles the whole request.
        /// </summary>
        public BasResponse GetAction(BasRequest request) =>
            _modelerActionsMapFactory.GetInstance(request.ActionType).Execute(request);

        /// <summary>
        /// Runs the requests one after another and returns responses in the same order. An
        /// exception in any action stops the loop and no partial list is returned.
        /// </summary>
        public List<BasMltiResponse> GetResources(BasMultiRequest[] requests)
        {
            List<BasMltiResponse> lstResponses = new List<BasMltiResponse>();

            foreach (BasMultiRequest request in requests)
            {
                var response = _modelerActionsMapFactory.GetInstance(request.request.ActionType).Execute(request.request);
                // The request's Tag is copied onto the response so the client can match each
                // response to its request.
                response.Tag = request.request.Tag;
                lstResponses.Add(new BasMltiResponse { Response = response });
            }

            return lstResponses;
        }
    }

    /// <summary>
    /// API that responds to the requests of the resources for the forms modeler
    /// REST external api proyect (api/forms-designer) implemented to connect the form modeler 
    /// html/css/js resourcess with the backend services.
    /// </summary>
    [AllowUserAuthenticatedAttribute]
    [AllowOAuth2Attribute]
    [RoutePrefix(("api/forms-designer"))]
    public class FormModelerController : ApiController
    {
        private readonly IFormModelerFacade _formModelerFacade;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        private readonly IAuthenticationService _authenticationService;

        public FormModelerController(IFormModelerFacade formModelerFacade,
            IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _formModelerFacade = formModelerFacade;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        /// <summary>
        ///  Supports all available requests delegating generic actions to specific
        ///  Action delegator
        /// </summary>
        /// <param name="request">
        ///  Request containing information about the
        ///  resources, language and type
        /// </param> 
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.ControlsDesigner)]
        [Route("resources")]
        [ResponseType(typeof(BasResponse))]
        public IHttpActionResult GetResource([FromBody] BasRequest request)
        {
            // The credential is loaded and page authorization checked before any action runs, so
            // an unauthorized call never reaches the facade.
            var userCredential = _authenticationService.LoadCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorizationAny(userCredential, MethodBase.GetCurrentMethod());

            // Wrapped in a delegate so BuildResponse controls when it runs.
            Func < BasResponse > todo = () => _formModelerFacade.GetAction(request);
            return BuildResponse(todo);
        }

        /// <summary>
        ///  Supports multi requests (more than one)
        /// </summary>
        /// <param name="requests">
        ///  Request containing information about the
        ///  resources, language and types of each request
        /// </param> 
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.ControlsDesigner)]
        [Route("multiresources")]
        [ResponseType(typeof(List<BasMltiResponse>))]
        public IHttpActionResult GetResources([FromBody] BasMultiRequest[] requests)
        {
            var userCredential = _authenticationService.LoadCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorizationAny(userCredential, MethodBase.GetCurrentMethod());

            Func<List<BasMltiResponse>> todo = () => _formModelerFacade.GetResources(requests);
            return BuildResponse(todo);
        }

        /// <summary>
        /// Executes the action delegate and wraps its result in an OK response,
        /// rethrowing any failure
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="responseAction">Delegate that builds the response content</param>
        /// <returns>Action result built from the delegate's result</returns>
        public IHttpActionResult BuildResponse<T>(Func<T> responseAction)
        {
            // Try captures any exception, Map turns a success into a 200 OK, and IfFailThrow
            // rethrows the failure so Web API's normal error handling applies.
            return Try(() => responseAction.Invoke())
                .Map(r => Ok(r))
                .IfFailThrow();
        }
    }
}

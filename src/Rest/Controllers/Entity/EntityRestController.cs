namespace PrivaTo.Rest.Controllers.Entity
{
    using System;
    using System.Linq;
    using System.Net.Http.Formatting;
    using System.Web;
    using System.Web.Http;
    using PrireNor.WarmUp.Contract.Formatters;
    using PrivaTo.Rest.Controllers.ControllerUtil;
    using PrivaTo.Rest.Controllers.ControllerUtil.Content;
    using PrireNor.Authentication.CustomAttributes;
    using PrireNor.Authentication.Service;
    using PrireNor.Commons;
    using PrireNor.Defs;
    using PrireNor.OAuth2.CustomAttributes;
    using PrireNor.UI;
    using PrireNor.UI.AJAX;
    using PrireNor.Web.Interfaces.Entities;
    using PrireNor.Web.Interfaces.Entities.Model;
    using PrireNor.Web.Modules;
    using PrireNor.Web.Services.Rest.EntityHandler.Facade;
    using PrireNor.Web.Services.Rest.EntityHandler.Model.ValueObject;
    using PrireNor.Web.Services.Rest.EntityHandler.Serializer;

    using Newtonsoft.Json;
    using PrireNor.WFES.ProcessEngine;
    using Prirenor.Metadata.Entities.Actions;
    using PrireNor.EntityManager;

    /// <summary>
    ///     Handles incoming Entity handler requests
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Entities")]
    public class EntityRestController : ApiController
    {
        /// <summary>
        ///     Interface of Authentication Service.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        ///     Interface of Entity Facade.
        /// </summary>
        private readonly IEntityHandlerFacade _businessFacade;

        /// <summary>
        ///     The serializer
        /// </summary>
        private readonly IJsonEntityHandlerSerializer _serializer;

        /// <summary>
        ///     Entity Actions Helper
        /// </summary>
        private readonly IActionsManagerHelper _actionsManagerHelper;

        /// <summary>
        ///     Process Engine Manager
        /// </summary>
        private readonly IProcessEngineManager _processEngine;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EntityRestController" /> class.
        /// </summary>
        public EntityRestController(
            IAuthenticationService authenticationService,
            IEntityHandlerFacade businessFacade,
            IJsonEntityHandlerSerializer serializer,
            IActionsManagerHelper actionsManagerHelper,
            IProcessEngineManager processEngineManager)
        {
            _authenticationService = authenticationService;
            _businessFacade = businessFacade;
            _serializer = serializer;
            _actionsManagerHelper = actionsManagerHelper;
            _processEngine = processEngineManager;
        }

        /// <summary>
        /// Gets the entity identifier from a entity and business keys.
        /// </summary>
        /// <param name="entityName">The name of entity.</param>
        /// <param name="businessKeys">The list of business keys.</param>
        /// <returns>A JSON with guid.</returns>
        [HttpGet, Route("Names/{entityName:length(0,50)}/BusinessKeysIds")]
        public JsonContent GetEntityId(string entityName, string businessKeys)
        {
            // No credential is passed here, unlike the other lookups in this controller. The
            // entityName route constraint only accepts 0 to 50 characters. The result goes through
            // the injected serializer, not the camelCase Serialize helper.
            var result = _businessFacade.GetEntityId(entityName, businessKeys);
            return new JsonContent(_serializer.Serialize(result));
        }

        /// <summary>
        ///     Lists the entities available for rest services.
        /// </summary>
        /// <returns>Json with the result.</returns>
        [HttpGet, Route("")]
        public JsonContent ListEntities()
        {
            // The facade receives the caller's credential, taken from the current HTTP context.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            var result = _businessFacade.ListEntities(credential);
            return new JsonContent(_serializer.Serialize(result));
        }

        /// <summary>
        ///     Lists the entities instances with only the brief attrib value
        /// </summary>
        /// <param name="guidEntity"></param>
        /// <returns>Json</returns>
        [HttpGet, Route("{guidEntity:guid}/Instances/Brief")]
        public JsonContent EntityInstancesBrief(Guid guidEntity, bool filterInstancesDisabled = false)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            var entityInstances = _businessFacade.EntityInstances(credential, guidEntity, filterInstancesDisabled);
            // Serialized with the local camelCase helper, so property names reach the client
            // starting lowercase.
            return new JsonContent(Serialize(entityInstances));
        }

        /// <summary>
        /// Lists the entities instance with specific atribute value
        /// </summary>
        /// <param name="guidEntity">The GuidEntity</param>
        /// <param name="guidAttribute">The GuidAttribute</param>
        /// <returns>Json with Entity Instances with specific attribute value.</returns>
        [HttpGet, Route("{guidEntity:guid}/Instances/{guidAttribute:guid}/Brief")]
        public JsonContent EntityInstancesBrief(
            Guid guidEntity,
            Guid guidAttribute,
            [FromUri] string displayAttribFilter = "",
            [FromUri] bool allData = false)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // An empty displayAttribFilter and allData false are the defaults when the query
            // string omits them.
            var entityInstances = _businessFacade.EntityInstances(credential, guidEntity, guidAttribute, displayAttribFilter, allData);
            return new JsonContent(Serialize(entityInstances));
        }

        /// <summary>
        /// Migrates the entities instance.
        /// </summary>
        /// <returns>Json with the result.</returns>
        [HttpGet]
        [Route("migratedEntity")]
        public JsonContent MigratedEntity(Guid guidEntity)
        {
            var migrateddCases = _businessFacade.MigratedEntity(guidEntity);
            // The count is wrapped under the key "result", not returned bare.
            return new JsonContent(Serializer.SerializeValue("result", migrateddCases));
        }

        /// <summary>
        /// Gets the context mapping for Entity cascading actions.
        /// </summary>
        /// <param name="formData">The form data.</param>
        /// <returns>The JSON of the retrieved mapping.</returns>
        [HttpPost, Route("Mapping")]
        public JsonContent Mapping([FromBody]FormDataCollection formData)
        {
            var accumulatedContextString = formData.GetFormValue<string>("accumulatedContext", true);
            var guidEntity = formData.GetFormValue<string>("guidEntity");
            var xpathContext = formData.GetFormValue<string>("xpathContext");
            var collectionId = formData.GetFormValue<string>("collectionId");
            var collectionType = formData.GetFormValue<string>("collectionType");
            // An absent collectionId becomes Guid.Empty. A present but empty or malformed one
            // makes Guid.Parse throw FormatException.
            var idCollection = collectionId != null ? Guid.Parse(collectionId) : Guid.Empty;
            // Without guidEntity, the entity is derived from guidAction. Only Process-type actions
            // supply one, and then the entity name also replaces xpathContext.
            if (String.IsNullOrEmpty(guidEntity))
            {
                var guidAction = formData.GetFormValue<string>("guidAction");
                if (!String.IsNullOrEmpty(guidAction))
                {
                    var action = this._actionsManagerHelper.GetEntityActionByGuidAction(Guid.Parse(guidAction));
                    if (action.Action.Type == EnumEntityActionType.Process)
                    {
                        var entityId = this._processEngine.GetProcessEntityId(action.Action.Reference, this._authenticationService.LoadCredential(HttpContext.Current));
                        var entity = CEntityManager.GetEntity(entityId);
                        guidEntity = entity.GuidEnt.ToString();
                        xpathContext = entity.Name;
                    }
                }
            }
            // By here guidEntity must be set, either posted or derived above. Otherwise Guid.Parse
            // below throws, for example when there is no guidAction or the action is not a
            // Process.
            var credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            // A JSON literal null yields a null context. A missing string makes DeserializeObject
            // throw ArgumentNullException.
            var accumulatedContext = JsonConvert.DeserializeObject<AccumulatedContext>(accumulatedContextString);
            var mapping = _businessFacade.GetMappedActions(credential, Guid.Parse(guidEntity), accumulatedContext, xpathContext, idCollection, collectionType);

            return new JsonContent(Serialize(mapping));
        }

        /// <summary>
        /// Gets the case image.
        /// </summary>
        /// <param name="formData">The form data.</param>
        /// <returns></returns>
        [HttpPost, Route("Image")]
        public JsonContent GetUserPictures([FromBody]FormDataCollection formData)
        {
            var entityParams = formData.GetFormValue<string>("entityParams", true);
            var resultdata = _businessFacade.GetCaseImage(entityParams);
            return new JsonContent(Serialize(resultdata));
        }

        /// <summary>
        /// Serializes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Thevalue serialized</returns>
        private string Serialize(object value)
        {
            // Settings are built on every call. The camelCase resolver turns a property GuidEnt
            // into "guidEnt".
            var settings = new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() };
            return JsonConvert.SerializeObject(value, settings);
        }
    }
}

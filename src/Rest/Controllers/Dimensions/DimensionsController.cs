/*
 * Handles dimensions under rest/Dimensions: it lists them, lists the active workflow classes,
 * creates, edits and deletes dimensions, and browses the entity-path node tree of a workflow
 * class. Each action takes the caller's credential from the current HttpContext, validates it
 * against the executing method, calls the dimensions facade and turns the returned models into
 * JSONObject trees through overloaded Serialize helpers. Create and edit read the same five form
 * fields, but create reads them before the authorization check and edit reads them after it. The
 * single-dimension helper reports a facade error message as a warning object instead of the
 * dimension's fields.
 */
using PrireNor.Analysis.ClientFacade.PublicServices;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authorization;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Authentication.Service;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrireNor.Web.Services.Rest.DimensionsHandler.Facade;
using Prirenor.Metadata;
using Prirenor.UtilCommon.JSON;
using System;
using System.Collections.Generic;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;
using System.Reflection;
using PrireNor.OAuth2.CustomAttributes;

namespace PrivaTo.Rest.Controllers.Dimensions
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Dimensions")]
    public class DimensionsController : ApiController
    {
        #region Variables

        /// <summary>
        /// All three facades come in through the constructor and never change; every action uses
        /// the authentication and authorization pair before it touches _dimensionsFacade.
        /// </summary>
        private readonly IDimensionsHandlerFacade _dimensionsFacade;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        #endregion Variables

        #region Constructor

        public DimensionsController(IDimensionsHandlerFacade dimensionsFacade, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _dimensionsFacade = dimensionsFacade;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        #endregion Constructor

        #region Web Methods

        [HttpGet]
        [AuthorizedPages(AuthorizationPages.Dimensions)]
        [Route("ActiveProcess")]
        public JsonContent ActiveProcess()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // MethodBase.GetCurrentMethod ties the check to this specific action; only if it
            // returns normally does the facade call below run.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            var result = _dimensionsFacade.GetActiveWFClasses();
            return new JsonContent(Serializer.Serialize("WFClasses", result, true));
        }

        [HttpGet]
        [AuthorizedPages(AuthorizationPages.Dimensions)]
        [Route("")]
        public JsonContent GetDimensions()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The credential is passed on, so the facade can decide which dimensions this caller
            // gets.
            var result = _dimensionsFacade.GetDimensions(credential);
            return new JsonContent(Serialize(result));
        }
        /// <summary>
        /// An empty list gives {"dimensions":[]}; in this list form the path is written as
        /// "entityPath" and creatorUser is included.
        /// </summary>
        private JSONObject Serialize(List<DimensionModel> dimensions)
        {
            var root = new JSONObject();
            JSONArray dimensionsArray = new JSONArray();
            foreach (DimensionModel dimension in dimensions)
            {
                JSONObject dimensionNode = new JSONObject();
                dimensionNode.put("id", dimension.Id);
                dimensionNode.put("guid", dimension.Guid);
                dimensionNode.put("displayName", dimension.DisplayName);
                dimensionNode.put("name", dimension.Name);
                dimensionNode.put("administrable", dimension.IsAdministrable);
                dimensionNode.put("creatorUser", dimension.CreatorUser);
                dimensionNode.put("entityPath", dimension.SrcEntityPath);
                dimensionNode.put("description", dimension.Description);
                dimensionNode.put("idWfClass", dimension.WfClassId);
                dimensionNode.put("guidWfClass", dimension.WfClassGuid);
                dimensionsArray.put(dimensionNode);
            }
            root.put("dimensions", dimensionsArray);
            return root;
        }

        [HttpPut]
        [AuthorizedPages(AuthorizationPages.Dimensions)]
        [Route("Administrable")]
        public JsonContent CreateDimension([FromBody] FormDataCollection formData)
        {
            // Four fields are read with true as the third argument; description alone is read with
            // false and falls back to string.Empty.
            string name = WebApiUtil.GetFormValue<string>(formData, "name", true);
            string displayName = WebApiUtil.GetFormValue<string>(formData, "displayName", true);
            string description = WebApiUtil.GetFormValue<string>(formData, "description", false, string.Empty);
            int idWfClass = WebApiUtil.GetFormValue<int>(formData, "idWfClass", true);
            string entityPath = WebApiUtil.GetFormValue<string>(formData, "entityPath", true);

            // Here the form values are read before the authorization check; EditDimension reads
            // them after it.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            DimensionModel dimension = _dimensionsFacade.CreateAdministrableDimension(credential, name, displayName, description, idWfClass, entityPath);
            
            return new JsonContent(Serialize(dimension));
            
        }
        /// <summary>
        /// A non-empty ErrorMessage replaces all fields with {"status":"warning","message":…};
        /// otherwise the path is written as "srcEntityPath" and creatorUser is left out, unlike the
        /// list form.
        /// </summary>
        private JSONObject Serialize(DimensionModel dimension)
        {
            var root = new JSONObject();
            if (string.IsNullOrEmpty(dimension.ErrorMessage))
            {
                root.put("id", dimension.Id);
                root.put("guid", dimension.Guid);
                root.put("displayName", dimension.DisplayName);
                root.put("name", dimension.Name);
                root.put("administrable", dimension.IsAdministrable);
                root.put("srcEntityPath", dimension.SrcEntityPath);
                root.put("description", dimension.Description);
                root.put("idWfClass", dimension.WfClassId);
                root.put("guidWfClass", dimension.WfClassGuid);
            }
            else
            {
                root.put("status", "warning");
                root.put("message", dimension.ErrorMessage);
            }
            return root;
        }

        [HttpDelete]
        [AuthorizedPages(AuthorizationPages.Dimensions)]
        [Route("{idDimension}")]
        public JsonContent DeleteDimension(int idDimension, [FromUri] bool isAdministrable)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // The reply is true only when the facade call returns; any exception from the delete
            // becomes false and is not rethrown.
            var response = false;
            try
            {
                _dimensionsFacade.DeleteDimension(idDimension, isAdministrable);
                response = true;
            }
            catch (Exception)
            {
                response = false;
            }

            return new JsonContent(Serialize("response", response));
        }
        private JSONObject Serialize(string label, bool response)
        {
            var root = new JSONObject();
            // The bool is sent as a lowercase string, so the JSON holds {"response":"false"}
            // rather than a JSON boolean.
            root.put(label, response.ToString().ToLower());
            return root;
        }

        [HttpPost]
        [AuthorizedPages(AuthorizationPages.Dimensions)]
        [Route("{idDimension:int}")]
        public JsonContent EditDimension(int idDimension, [FromBody] FormDataCollection formData)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            string name = WebApiUtil.GetFormValue<string>(formData, "name", true);
            string displayName = WebApiUtil.GetFormValue<string>(formData, "displayName", true);
            string description = WebApiUtil.GetFormValue<string>(formData, "description", false, string.Empty);
            int idWfClass = WebApiUtil.GetFormValue<int>(formData, "idWfClass", true);
            string entityPath = WebApiUtil.GetFormValue<string>(formData, "entityPath", true);

            // The result goes through the single-dimension serializer, so a facade error message
            // comes back as the warning object.
            var result = _dimensionsFacade.EditDimension(credential, idDimension, name, displayName, description, idWfClass, entityPath);
            return new JsonContent(Serialize(result));
        }

        [HttpGet]
        [AuthorizedPages(AuthorizationPages.Dimensions)]
        [Route("EntityChildNodes")]
        public JsonContent EntityPathChildNodesAction(int idWfClass, string pathNodeType = "", int? idNode = -1, string nodeDisplayPath = "", string nodePath = "")
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // Query parameters can bind as null, for example when idNode is given with an empty
            // value, so the declared defaults of -1 and empty strings are applied again here.
            var result = _dimensionsFacade.EntityPathChildNodesAction(pathNodeType ?? string.Empty, idNode ?? -1, nodeDisplayPath ?? string.Empty, nodePath ?? string.Empty, idWfClass);
            return new JsonContent(Serialize(result));
        }
        /// <summary>
        /// The top-level nodes are written here and their descendants through ProcessNode; the
        /// "children" key is added only when a node has at least one child.
        /// </summary>
        private JSONObject Serialize(List<EntityPathNode> result)
        {
            var root = new JSONObject();
            JSONArray jsonArray = new JSONArray();
            foreach(var node in result)
            {
                var nodeJsonObject = new JSONObject();
                nodeJsonObject.put("nodeTitle", node.NodeTitle);
                nodeJsonObject.put("idNode", node.IdNode);
                nodeJsonObject.put("nodeDisplayPath", node.NodeDisplayPath);
                nodeJsonObject.put("nodeType", node.NodeType);
                nodeJsonObject.put("nodePath", node.NodePath);

                if (node.Children.Count > 0)
                {
                    JSONArray childrenArray = new JSONArray();
                    foreach (var child in node.Children)
                    {
                        childrenArray.put(ProcessNode(child));
                    }
                    nodeJsonObject.put("children", childrenArray);
                }

                jsonArray.put(nodeJsonObject);
            }
            root.put("nodes", jsonArray);
            return root;
        }
        /// <summary>
        /// This recurses once per tree level and writes the same five fields as the top-level loop,
        /// so a leaf node has no "children" key.
        /// </summary>
        private JSONObject ProcessNode(EntityPathNode node)
        {
            var nodeJsonObject = new JSONObject();
            nodeJsonObject.put("nodeTitle", node.NodeTitle);
            nodeJsonObject.put("idNode", node.IdNode);
            nodeJsonObject.put("nodeDisplayPath", node.NodeDisplayPath);
            nodeJsonObject.put("nodeType", node.NodeType);
            nodeJsonObject.put("nodePath", node.NodePath);

            if (node.Children.Count > 0)
            {
                JSONArray childrenArray = new JSONArray();
                foreach (var child in node.Children)
                {
                    childrenArray.put(ProcessNode(child));
                }
                nodeJsonObject.put("children", childrenArray);
            }

            return nodeJsonObject;
        }
        #endregion Web Methods

    }
}

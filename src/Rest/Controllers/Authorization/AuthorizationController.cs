using Bb = PrireNor.BL.AuthorizationNodes;
using System.Collections.Generic;
using System.Web.Http;
using Prirenor.MD.BusinessEntities.Security;
using System;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Authentication.CustomAttributes;
using Newtonsoft.Json;
using PrireNor.BL.AuthorizationNodes.Model.Permissions;

namespace PrivaTo.Rest.Controllers.Authorization
{
    /// <summary>
    /// Every action is under api/Authorization. A GET and a PUT share each element route, and the
    /// two element routes differ only by the extra subType segment.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Authorization")]
    public class AuthorizationController : ApiController
    {
        private readonly Bb.IAuthorizationService _authorizationService;

        public AuthorizationController(Bb.IAuthorizationService authorizationService)
        {
            _authorizationService = authorizationService;
        }

        /// <summary>
        /// Get the Authorization Nodes
        /// </summary>
        [HttpGet]
        [Route("")]
        public IEnumerable<Bb.Model.Node> Get()
        {
            return this._authorizationService.GetNodes();
        }

        /// <summary>
        /// Get the Authorization Nodes by type
        /// </summary>
        [HttpGet]
        [Route("{type}")]
        public IEnumerable<Bb.Model.Node> GetNodesById(PermissionsType type)
        {
            return this._authorizationService.GetNodesByParentId(type);
        }

        /// <summary>
        /// Get the Authorization for one element
        /// </summary>
        /// <param name="type">module type</param>
        /// <param name="id">Id of element</param>
        [HttpGet]
        [Route("{type}/{id:guid}")]
        public Prirenor.MD.BusinessEntities.Security.Authorization Get(PermissionsType type, Guid id)
        {
            return this._authorizationService.GetAuthorizationByParentId(type, id);
        }

        /// <summary>
        /// Get the a specific authorization for one element
        /// </summary>
        /// <param name="type">module type</param>
        /// <param name="subType">authorization Type</param>
        /// <param name="id">Id of element</param>
        [HttpGet]
        [Route("{type}/{subType}/{id:guid}")]
        public Prirenor.MD.BusinessEntities.Security.Authorization GetPermission(PermissionsType type, AuthorizationObjectType subType, Guid id)
        {
            return this._authorizationService.GetAuthorizationByParentId(type, subType, id);
        }

        /// <summary>
        /// Update All Authorization of one element
        /// </summary>
        /// <param name="type">module type</param>
        /// <param name="id">Id of element</param>
        /// <param name="json">data to update</param>
        [HttpPut]
        [Route("{type}/{id:guid}")]
        public void PutAuthorization(PermissionsType type, Guid id, [FromBody] string json)
        {
            // The body is read as one JSON string holding the serialized Authorization, so clients
            // send the object encoded again as a string literal. A missing body leaves json null,
            // and DeserializeObject then throws.
            this._authorizationService.PutAuthorization(type, id, JsonConvert.DeserializeObject<Prirenor.MD.BusinessEntities.Security.Authorization>(json));
        }

        /// <summary>
        /// Update One Specific authorization of one element
        /// </summary>
        /// <param name="type">module type</param>
        /// <param name="subType">authorization Type</param>
        /// <param name="id">Id of element</param>
        /// <param name="json">data to update</param>
        [HttpPut]
        [Route("{type}/{subType}/{id:guid}")]
        public void PutAuthorization(PermissionsType type, AuthorizationObjectType subType, Guid id, [FromBody] string json)
        {
            // The body is string-wrapped as in the full update, but only the subType part of the
            // element's authorization is passed on.
            this._authorizationService.PutAuthorization(type, subType, id, JsonConvert.DeserializeObject<Prirenor.MD.BusinessEntities.Security.Authorization>(json));
        }
    }
}

#region Using Directives

using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

using PrireNor.EntityManager.Util;
using PrireNor.WFES;

using PrireNor.Web.Interfaces.BL;
using PrireNor.Web.Interfaces.Entities.Model;

using PrivaTo.Rest.Controllers.ControllerUtil;

using Prirenor.Metadata.Workportal.Images;

using Prirenor.Settings;

using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.EntityManager;
using PrireNor.OAuth2.CustomAttributes;

using Serializer = PrivaTo.Rest.Controllers.ControllerUtil.Serializer;

using Newtonsoft.Json;
using Prirenor.Metadata;
using Prirenor.Metadata.Workportal;

#endregion

namespace PrivaTo.Rest.Controllers.Processes
{
    /// <summary>
    /// Every action here requires either a signed-in user or an OAuth2 token. Routes sit under
    /// api/Processes, and all collaborators come in through the constructor.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Processes")]
    public class ProcessesController : ApiController
    {

        private readonly IAuthenticationService _authenticationService;
        private readonly PrireNor.WFES.ProcessEngine.IProcessEngineManager _processEngine;
        private Prirenor.Metadata.Interfaces.IMetadataManager _metadataManager;

        private Prirenor.Metadata.Cache.ICacheManager _cacheManager;

        private readonly ICaseStateManager _casesStateManager;

        /// <summary>
        /// Initializes a new instance of the controller with its dependencies
        /// </summary>
        public ProcessesController(PrireNor.WFES.ProcessEngine.IProcessEngineManager processEngineManager,
                                     Prirenor.Metadata.Interfaces.IMetadataManager metadataManager,
                                     Prirenor.Metadata.Cache.ICacheManager cacheManager,
                                     ICaseStateManager casesStateManager,
                                     IAuthenticationService authenticationService)
        {
            this._authenticationService = authenticationService;
            this._processEngine = processEngineManager;
            this._metadataManager = metadataManager;
            this._cacheManager = cacheManager;
            this._casesStateManager = casesStateManager;
        }

        /// <summary>
        /// Gets the start context for the specified process
        /// </summary>
        /// <returns>the start context of the process</returns>
        [Route("{processId:Guid}/StartContext")]
        public object Get(Guid processId)
        {
            //Obtiene el id del contexto a partir del id del proceso
            int entId = this._processEngine.GetProcessEntityId(processId, this._authenticationService.LoadCredential(HttpContext.Current));
            // The entity is loaded only for a positive id. A zero or negative id from the engine
            // ends the request with a 500 before the entity is read below.
            CEntity entity;
            if (entId > 0)
            {
                entity = CEntityManager.GetEntity(entId);
            }
            else
            {
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

            //Obtiene el attributo relacionado con el workflow
            var relatedAttribute = this.GetRelatedAttributeByGuidProcess(processId);

            // The engine returns a form type, not a flag. Any value other than None counts as
            // having a start form.
            var hasStartForm = this._processEngine.HasStartForm(processId) != PrireNor.WFES.ProcessEngine.Entities.TypeForm.None;

            return new
            {
                hasStartForm,
                contextId = entity.GuidEnt,
                contextName = entity.Name,
                relatedAttributeName = relatedAttribute.Name
            };
        }

        /// <summary>
        /// Gets the related attribute by guid of process.
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        /// <returns>Context attribute to process.</returns>
        private CAttribute GetRelatedAttributeByGuidProcess(Guid processId)
        {
            // This resolves the process to its workflow class, then to its definition. The process
            // entity is loaded from the definition, and the attribute is looked up in it by the id
            // the definition names.
            int wfClassId = this._processEngine.GetIdWfClass(processId);
            var wfDefinition = CWorkflowManager.WfManager.getProcessDefinition(wfClassId);
            var entity = PrireNor.EntityManager.CEntityManager.GetEntity(wfDefinition.GetProcessPV().Value);
            return entity.AttributesID[wfDefinition.GetProcessEntity_ApplicationRelatedAttribute()];
        }

        /// <summary>
        /// Gets the icon of the specified process
        /// </summary>
        /// <returns>the icon of the process</returns>
        [Route("{processId:Guid}/Icon")]
        public object GetIcon(Guid processId)
        {
            // The lookup may return null. The null-conditionals then give null font and image, so
            // the response is still a 200 with both fields empty.
            var iconDefinition = _metadataManager.GetIconByParentId(processId, _cacheManager);

            var iconData = new
            {
                font = iconDefinition?.Font,
                image = iconDefinition?.Image
            };

            var response = this.Request.CreateResponse(HttpStatusCode.OK, iconData);
            // Clients and proxies may reuse this response for up to a day. A changed icon can take
            // that long to show.
            response.Headers.CacheControl = new CacheControlHeaderValue
            {
                MaxAge = TimeSpan.FromDays(1)
            };
            return response;
        }

        #region CasesData

        /// <summary>
        /// Obtiene a través de un proveedor de datos las tareas/casos para los filtros our on my activities
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <param name="calculateFilters">Indicate if system calculate filter query counters</param>
        /// <param name="page">The page.</param>
        /// <param name="pagsize">The pagesize.</param>
        /// <param name="idWorkflow">The id workflow.</param>
        /// <param name="idCase">The id case.</param>
        /// <param name="taskState">State of the task.</param>
        /// <param name="mobileDevice">if set to <c>true</c> [mobile device].</param>
        /// <param name="orderType">Order by type.</param>
        /// <param name="orderField">Order by field.</param>
        /// <returns>
        /// Object
        /// </returns>
        [Route("CasesData/MyActivities")]
        [HttpGet]
        public object MyActivities([FromUri] string filters = "", [FromUri] int page = 1, [FromUri] int pagsize = 10, [FromUri] int idWorkflow = -1, [FromUri] int idCase = -1, [FromUri] string taskState = "all", [FromUri] bool mobileDevice = false, [FromUri] string orderType = "", [FromUri] string orderField = "", bool calculateFilters = true)
        {
            CollectionsDataFiltered response;
            try
            {
                // The literal must match a member name of EnumCaseStateType, ignoring case.
                // Otherwise Enum.Parse throws, and the general catch below turns that into a 500.
                var casesStateType = (EnumCaseStateType)Enum.Parse(typeof(EnumCaseStateType), "MyActivities", true);
                // The third pagination value is -1 when PRF_DisableQECasesPagination is true and
                // -100 otherwise. The setting defaults to false.
                var queryFiltersDefinition = new CaseStateParamsVO(
                    new PaginationInf(Convert.ToInt32(page), Convert.ToInt32(pagsize), CSettingsFactory.GetBoolean("PRF_DisableQECasesPagination", false) ? -1 : -100),
                    orderField,
                    filters,
                    orderType,
                    true,
                    idWorkflow,
                    idCase,
                    casesStateType,
                    taskState,
                    false,
                    false);
                response = _casesStateManager.GetMyCaseData(_authenticationService.LoadCredential(HttpContext.Current), queryFiltersDefinition);
            }
            catch (PrireNor.BL.ExceptionManagement.BLException ex)
            {
                // BLException is caught first so it reaches the caller instead of the 500 result
                // below. Swapping the catch order would send it to the general handler.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure becomes a 500 result carrying the exception. This is why the
                // method returns object rather than a row set.
                return this.InternalServerError(ex);
            }
            return response.ConvertToRowSet();
        }

        /// <summary>
        /// Obtiene a través de un proveedor de datos las tareas/casos para los filtros pendings
        /// </summary>
        /// <param name="filters">The filters.</param>
        /// <param name="page">The page.</param>
        /// <param name="pagsize">The pagesize.</param>
        /// <param name="idWorkflow">The id workflow.</param>
        /// <param name="idCase">The id case.</param>
        /// <param name="taskState">State of the task.</param>
        /// <param name="mobileDevice">if set to <c>true</c> [mobile device].</param>
        /// <param name="orderType">Order by type.</param>
        /// <param name="orderField">Order by field.</param>
        /// <param name="calculateFilters">Indicate if system calculate filter query counters</param>
        /// <returns>
        /// Object
        /// </returns>
        [Route("CasesData/MyPendings")]
        [HttpGet]
        public object MyPendings([FromUri] string filters = "", [FromUri] int page = 1, [FromUri] int pagsize = 10, [FromUri] int idWorkflow = -1, [FromUri] int idCase = -1, [FromUri] string taskState = "all", [FromUri] bool mobileDevice = false, [FromUri] string orderType = "", [FromUri] string orderField = "", bool calculateFilters = true)
        {
            CollectionsDataFiltered response;
            try
            {
                // This is the same query as MyActivities; only the case-state type differs.
                var casesStateType = (EnumCaseStateType)Enum.Parse(typeof(EnumCaseStateType), "MyPendings", true);
                var queryFiltersDefinition = new CaseStateParamsVO(
                    new PaginationInf(Convert.ToInt32(page), Convert.ToInt32(pagsize), CSettingsFactory.GetBoolean("PRF_DisableQECasesPagination", false) ? -1 : -100),
                                    orderField, filters, orderType, true, idWorkflow, idCase, casesStateType, taskState, false, false);

                response = _casesStateManager.GetMyCaseData(_authenticationService.LoadCredential(HttpContext.Current), queryFiltersDefinition);
            }
            catch (PrireNor.BL.ExceptionManagement.BLException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                return this.InternalServerError(ex);
            }
            return response.ConvertToRowSet();
        }
        
        #endregion

    }
}

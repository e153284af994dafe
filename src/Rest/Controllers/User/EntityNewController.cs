/*
 * Returns entity navigation data for the current user under api/CurrentUser/Entities: a page of an
 * entity's instances, and the filters for the same view. Both actions pack route and query values
 * plus the caller's credential into a ParameterDataCollectionsVO and hand it to
 * IEntityDataNavigation. The result then goes through DateGlobalizationSerialize, which gives
 * UserDateTimeSerializer a DateTime formatter built from the caller's time zone.
 */
using System;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.BL;
using PrireNor.Web.Interfaces.Entities;
using PrivaTo.Rest.Controllers.Util;

namespace PrivaTo.Rest.Controllers.User
{

    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/CurrentUser/Entities")]
    public class EntityNewController : ApiController
    {
        #region Private

        private readonly IEntityDataNavigation _entityDataNavigation;
        private readonly IAuthenticationService _authenticationService;
        private readonly IGlobalization _globalization;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityNewController"/> class.
        /// </summary>
        public EntityNewController(IEntityDataNavigation entityDataNavigation, IAuthenticationService authenticationService, IGlobalization globalization)
        {
            this._entityDataNavigation = entityDataNavigation;
            this._authenticationService = authenticationService;
            this._globalization = globalization;
        }

        #endregion

        /// <summary>
        /// xpath is a single route segment and cannot span slashes. filters defaults to the string
        /// [], pag and pagSize to 1 and 10, collectionId to null and defaultFilterApplied to true.
        /// </summary>
        [HttpGet]
        [Route("{entity:Guid}/Data/{surrogateKey:int}/{xpath}")]
        public object GetEntityInstances(
            Guid entity, //Entity
            int surrogateKey, //surrogateKey
            string xpath, // xpath                      
            [FromUri]Prirenor.Metadata.Forms.TemplateType templateType = Prirenor.Metadata.Forms.TemplateType.Execution,
            [FromUri]string filters = "[]",
            [FromUri]bool isProcessData = false,
            [FromUri]int pag = 1,
            [FromUri]int pagSize = 10,
            [FromUri]Guid? collectionId = null,
            [FromUri]bool defaultFilterApplied = true
        )
        {
            //Info from request
            var param = new PrireNor.Web.Interfaces.Facts.Model.ParameterDataCollectionsVO
            {
                DeviceType = "Desktop",
                Credential = this._authenticationService.LoadCredential(HttpContext.Current),
                IsProcessData = isProcessData,
                TemplateType = templateType,
                EntityGuid = entity,
                SurrogateKey = surrogateKey,
                Xpath = xpath,
                Filters = filters,
                ActualPage = pag,
                PageSize = pagSize,
                CollectionId = collectionId,
                DefaultFilterApplied = defaultFilterApplied
            };
            // The navigation result is converted to a row set first, and that row set is what gets
            // date-formatted and returned.
            var rowSet = _entityDataNavigation.GetEntityPolimorphicDataByTemplate(param).ConvertToRowSet();
            return DateGlobalizationSerialize(param.Credential, rowSet);
        }

        /// <summary>
        /// templateType and filters lack [FromUri], but as an enum and a string they are simple
        /// types that Web API binds from the URI anyway. No paging or IsProcessData values are set
        /// here.
        /// </summary>
        [HttpGet]
        [Route("{sourceEntity:Guid}/Filters/{surrogateKey:int}/{xpath}")]
        public object GetFilters(
            Guid sourceEntity,
            int surrogateKey,
            string xpath,
            Prirenor.Metadata.Forms.TemplateType templateType = Prirenor.Metadata.Forms.TemplateType.Execution,
            string filters = "[]",
            [FromUri]Guid? collectionId = null,
            [FromUri]bool defaultFilterApplied = true
            )
        {
            var param = new PrireNor.Web.Interfaces.Facts.Model.ParameterDataCollectionsVO
            {
                DeviceType = "Desktop",
                Credential = this._authenticationService.LoadCredential(HttpContext.Current),
                EntityGuid = sourceEntity,
                SurrogateKey = surrogateKey,
                Xpath = xpath,
                TemplateType = templateType,
                Filters = filters,
                CollectionId = collectionId,
                DefaultFilterApplied = defaultFilterApplied
            };
            var collectionFilters = _entityDataNavigation.GetFilters(param);
            return DateGlobalizationSerialize(param.Credential, collectionFilters);
        }

        /// <summary>
        /// formatDate captures the credential, so each DateTime goes through
        /// ServerDateToClientDateWithCulture for credential.TimeZone and is then written with
        /// jsonDateTimeFormat, the same format string for every caller.
        /// </summary>
        private Object DateGlobalizationSerialize(PrireNor.Defs.ICredential credential, object objectToSerialize)
        {
            var defaultDateFormat = PrireNor.Defs.DateTimeDefinitions.jsonDateTimeFormat;
            Func<DateTime, string> formatDate = date => this._globalization.ServerDateToClientDateWithCulture(date, credential.TimeZone).ToString(defaultDateFormat);
            // The object and the formatter both go to UserDateTimeSerializer.Serialize, and its
            // result is what the calling action returns.
            return UserDateTimeSerializer.Serialize(objectToSerialize, formatDate);
        }
        
    }
}

/*
 * Forwards CatalogQL query and change-set JSON strings to the CatalogQL facade, but only while the
 * EnableCatalogQL setting is exactly "true". Query returns the facade's result as a JSON array, or
 * an empty array when the feature is off. ExecuteChangeSet returns a "result" value of "true" on
 * success; otherwise it raises CatalogQLException.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using System.Web.Http;
using Prirenor.UtilCommon.JSON;
using static Prirenor.Settings.CSettingsFactory;
using PrireNor.Web.Services.Rest.CatalogQLHandler.Facade;
using PrireNor.Web.Services.Rest.ExceptionManagement;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using JsonContent = PrivaTo.Rest.Controllers.ControllerUtil.Content.JsonContent;
using static PrivaTo.Rest.Controllers.ControllerUtil.Serializer;

namespace PrivaTo.Rest.Controllers.CatalogQL
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/CatalogQL")]
    public class CatalogQlController : ApiController
    {
        /// <summary>
        /// Receives the raw JSON strings; parsing and execution happen behind this facade.
        /// </summary>
        private readonly ICatalogQLHandlerFacade _businessFacade;

        public CatalogQlController(ICatalogQLHandlerFacade businessFacade)
        {
            _businessFacade = businessFacade;
        }

        [HttpPost]
        [Route("Query")]

        public JsonContent Query([FromBody] string queryJson)
        {
            var documentsResponce = new JSONArray();
            // When the setting is off, the facade is never called and the caller gets an empty
            // array rather than an error.
            if (IsCatalogQLSettingEnabled())
            {
                documentsResponce = new JSONArray(_businessFacade.Query(queryJson));
            }
            return new JsonContent(documentsResponce);
        }

        [HttpPost]
        [Route("ExecuteChangeSet")]
        public JsonContent ExecuteChangeSet([FromBody] string changeSetJson)
        {
            try
            {
                // Because of short-circuit evaluation, the change set is not executed at all when
                // the setting is off.
                if (IsCatalogQLSettingEnabled() && _businessFacade.ExecuteChangeSet(changeSetJson))
                {
                    return new JsonContent(SerializeValue("result", "true"));
                }
                // Raised both when the feature is off and when the facade reports false, so the
                // two cases reach the caller the same way.
                throw new System.Exception("Execution response is false");

            }
            catch (System.Exception catalogQLError)
            {
                // Every failure, including facade exceptions, is rethrown as CatalogQLException
                // with an empty message and the cause kept as the inner exception.
                throw new CatalogQLException(string.Empty, catalogQLError);
            }
        }

        #region Helper methods
        private bool IsCatalogQLSettingEnabled()
        {
            // The match is case-sensitive, so "True" or "TRUE" leaves CatalogQL disabled.
            return Settings["EnableCatalogQL"] != null && Settings["EnableCatalogQL"] == "true";
        }

        #endregion
    }
}

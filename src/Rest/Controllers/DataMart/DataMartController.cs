/*
 * Serves read-only data mart process information. Each GET action passes the processId from its
 * query string to the injected facade and wraps the returned value in a JsonContent. The
 * authenticated-user and OAuth2 attributes sit on the class, so they apply to every action.
 */
using System.Web.Http;
using System.Net.Http.Formatting;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.DataMartHandler;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrivaTo.Rest.Controllers.ControllerUtil;

namespace PrivaTo.Rest.Controllers.DataMart
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/datamart")]
    public class DataMartController : ApiController
    {
        private readonly IDataMartHandlerFacade _dataMartFacade;

        public DataMartController(IDataMartHandlerFacade dataMartFacade)
        {
            this._dataMartFacade = dataMartFacade;
        }

        [HttpGet]
        [Route("process/definition")]
        public JsonContent ProcessDefinition(int processId)
        {
            return new JsonContent(_dataMartFacade.ProcessDefinition(processId));
        }
        
        [HttpGet]
        [Route("process/graphic-info")]
        public JsonContent ProcessGraphicInfo(int processId)
        {
            return new JsonContent(_dataMartFacade.GetProcessGraphicInfo(processId));
        }

        delegate string DataMartDelegate(string filters);

        /// <summary>
        /// Reads the "filters" form field as a raw JSON string and hands it to the given delegate;
        /// the string the delegate returns becomes the JSON content.
        /// </summary>
        private JsonContent Execute(FormDataCollection formData, DataMartDelegate action)
        {
            string filtersJsonRaw = WebApiUtil.GetFormValue<string>(formData, "filters");

            return new JsonContent(action(filtersJsonRaw));
        }
    }
}

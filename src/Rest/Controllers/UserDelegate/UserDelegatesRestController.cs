/*
 * Manages user delegations under rest/UserDelegate: paged listing per user, creation for one or
 * several processes, changing an end date and sub-delegation flag, and deletion. Each action reads
 * route or form values, converts date strings with Convert.ToDateTime, calls the delegates facade
 * and returns JSON. Listing and write results go through the injected serializer. In
 * UserDelegatesSerializer an empty validation list becomes an object with assignated set to true,
 * and any messages yield a 400 response listing them. Deletion serializes its flag directly.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Defs;
using PrireNor.Web.Interfaces.UsersDelegate.Model;
using PrireNor.Web.Modules;
using PrireNor.Web.Services.Rest.UserDelegateHandler.Facade;
using PrireNor.Web.Services.Rest.UserDelegateHandler.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.OAuth2.CustomAttributes;

namespace PrivaTo.Rest.Controllers.UserDelegate
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/UserDelegate")]
    public class UserDelegatesRestController : ApiController
    {
        private readonly IUserDelegatesHandlerFacade _businessFacade;

        private readonly PrireNor.Authentication.Service.IAuthenticationService _authentication;

        private readonly IUserDelegateSerializer _serializer;
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="businessFacade">Business facade <see cref="IUserDelegatesHandlerFacade"/> instance</param>
        /// <param name="authentication">Authentication service</param>
        /// <param name="serializer">Users Delegations serializer</param>
        public UserDelegatesRestController(IUserDelegatesHandlerFacade businessFacade, PrireNor.Authentication.Service.IAuthenticationService authentication, IUserDelegateSerializer serializer)
        {
            _businessFacade = businessFacade;
            _authentication = authentication;
            _serializer = serializer;
        }
        /// <summary>
        /// Get all users delegates by user
        /// Obtiene la lista de todos las delegationes de un usuario paginados por idUser
        /// </summary>
        /// <param name ="idUser">Id user</param>
        /// <param name ="pag">Page number</param>
        /// <param name ="pagSize">Page size</param>
        /// <param name ="orderType">Type Order: ASC o DESC</param>
        /// <param name ="orderField">Order field (case insensitive): UserName, idUser </param>
        /// <returns>List of UserDelegates</returns>
        [HttpGet]
        [Route("{idUser:int}/delegates")]
        public JsonContent GetListUserDelegate(int idUser, int pag = 1, int pagSize = 10, string orderType = "DESC", string orderField = "")
        {
            //Pagination object
            Prirenor.Interfaces.UserDelegate.PaginationInfo pagInfo = new Prirenor.Interfaces.UserDelegate.PaginationInfo();
            // With no query string the page is 1, the page size 10 and the order DESC with an
            // empty order field. These values pass to the facade without range checks, so for
            // example pag=0 or a negative page size reaches it as given.
            pagInfo.CurrentPage = pag;
            pagInfo.PageSize = pagSize;

            //Call users delegations handler
            UserDelegatesPageInfo response = _businessFacade.GetListUserDelegates(idUser, pagInfo, orderType, orderField);

            //Serialize response 
            return _serializer.Serialize(response);

        }

        /// <summary>
        /// Insert UserDelegate
        /// </summary>
        /// <param name="formData">Form data</param>
        /// <returns>ValidationMessages</returns>
        [HttpPost]
        [Route("")]
        public JsonContent InsertUserDelegate([FromBody]System.Net.Http.Formatting.FormDataCollection formData)
        {
            int idUser = WebApiUtil.GetFormValue(formData, "idUser", true, 0);
            int idDelegate = WebApiUtil.GetFormValue(formData, "idDelegate", true, 0);
            int idProcess = WebApiUtil.GetFormValue(formData, "idProcess", true, 0);
            string startDate = WebApiUtil.GetFormValue<string>(formData, "startDate");
            string endDate = WebApiUtil.GetFormValue<string>(formData, "endDate");
            // enableSub is read with false and 1, whereas the ids above are read with true and 0.
            int enableSub = WebApiUtil.GetFormValue(formData, "enableSub", false, (int)1);

            // Convert.ToDateTime parses with the server's current culture. A null string gives
            // DateTime.MinValue, and text it cannot parse throws FormatException, which is not
            // caught here.
            DateTime start = Convert.ToDateTime(startDate);
            DateTime end = Convert.ToDateTime(endDate);


            var validations = _businessFacade.InsertUserDelegates(idUser, idDelegate, idProcess, start, end, enableSub);

            return _serializer.Serialize(validations);
        }

        /// <summary>
        /// Insert UserDelegate for multiples processes
        /// </summary>
        /// <param name="formData">Form data</param>
        /// <returns>ValidationMessages</returns>
        [HttpPost]
        [Route("MultipleProcess")]
        public JsonContent InsertUserMultiplesDelegates([FromBody] System.Net.Http.Formatting.FormDataCollection formData)
        {
            // Unlike the single insert, these ids are read with the generic overload, without the
            // flag and fallback arguments passed there.
            int idUser = WebApiUtil.GetFormValue<int>(formData, "idUser");
            int idDelegate = WebApiUtil.GetFormValue<int>(formData, "idDelegate");
            string idsProcess = WebApiUtil.GetFormValue<string>(formData, "idsProcess");
            string startDate = WebApiUtil.GetFormValue<string>(formData, "startDate");
            string endDate = WebApiUtil.GetFormValue<string>(formData, "endDate");
            int enableSub = WebApiUtil.GetFormValue(formData, "enableSub", false, (int)1);

            // Strips brackets, double quotes and backslashes, then splits on commas, so array text
            // such as ["12","15"] becomes the two strings 12 and 15. An empty array [] becomes a
            // single empty string, and spaces after commas stay on the ids.
            string[] arrayProcesss = idsProcess.Replace("[", "").Replace("]", "").Replace("\"", "").Replace("\\", "").Split(',');

            // Both dates are parsed the same way as in InsertUserDelegate, with the same culture
            // dependence and exceptions.
            DateTime start = Convert.ToDateTime(startDate);
            DateTime end = Convert.ToDateTime(endDate);

            var validations = _businessFacade.InsertUserMultiplesDelegates(idUser, idDelegate, arrayProcesss, start, end, enableSub);

            return _serializer.Serialize(validations);
        }


        /// <summary>
        /// Update UserDelegate
        /// </summary>
        /// <param name="idDelegation">Id BA_DELEGATION</param>
        /// <param name="formData">Form data</param>
        /// <returns>ValidationMessages</returns>
        [HttpPut]
        [Route("{idDelegation:int}")]
        public JsonContent UpdateUserDelegate(int idDelegation, [FromBody]System.Net.Http.Formatting.FormDataCollection formData)
        {
            // Only the end date and sub-delegation flag can change; the delegation is identified
            // by the route id alone.
            string endDate = WebApiUtil.GetFormValue<string>(formData, "endDate");
            int enableSub = WebApiUtil.GetFormValue(formData, "enableSub", false, (int)1);

            DateTime end = Convert.ToDateTime(endDate);

            var validations = _businessFacade.UpdateUserDelegates(idDelegation, end, enableSub);

            return _serializer.Serialize(validations);
        }

        /// <summary>
        /// Delete UserDelegate
        /// </summary>
        /// <param name="idDelegation">Id BA_DELEGATION</param>
        /// <returns>If the userdelegate was deleted</returns>
        [HttpDelete]
        [Route("{idDelegation:int}")]
        public JsonContent DeleteUserDelegate(int idDelegation)
        {
            var deleted = _businessFacade.DeleteUserDelegates(idDelegation);
            // Deletion bypasses the injected serializer and returns an object holding the facade's
            // result under the key deleted.
            return new JsonContent(Serializer.SerializeValue("deleted", deleted));
        }

    }
}

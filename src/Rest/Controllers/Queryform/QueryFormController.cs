/*
 * Handles REST calls under rest/StoredQueryForms to list, create, update and delete stored query
 * forms. It can also list the forms of a given user and transfer forms from one user to another.
 * Each action takes the caller's credential from the current HTTP context and hands it, with
 * values read from the request form, to the query form facade. Listing endpoints share Serialize,
 * which builds one object holding a storedQueryForms array. Create, update and delete return the
 * facade's result serialized under the key response. Create and update share one facade save call
 * that differs only in the id passed.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Validation;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Prirenor.Injection.Attributes;
using PrireNor.Defs;
using PrireNor.Web.Services.Rest.QueryFormHandler.Facade;
using PrireNor.Authentication.Service;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using Prirenor.UtilCommon.JSON;
using System.Web;
using System;
using Prirenor.BusinessEntities.Forms;

namespace PrivaTo.Rest.Controllers.Queryform
{
    /// <summary>
    /// Controller to manage stored query forms requests
    /// </summary>
    [RoutePrefix("rest/StoredQueryForms")]
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Transient)]
    public class QueryFormController : ApiController, IQueryFormController
    {

        /// <summary>
        /// The facade does the stored-form work; this controller only maps HTTP input and output
        /// around it.
        /// </summary>
        private readonly IQueryFormHandlerFacade _businessFacade;
        private readonly IAuthenticationService _authentication;

        public QueryFormController(IQueryFormHandlerFacade businessFacade, IAuthenticationService authentication)
        {
            _businessFacade = businessFacade;
            _authentication = authentication;
        }

        [HttpGet]
        [Route("")]
        public JsonContent GetAllStoredQueryForms()
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            // The facade returns the list already sorted, and Serialize keeps that order in the
            // JSON array.
            List<StoredQueryForm> storedQueryForms = _businessFacade.GetAndSortAllStoredQueryForms(credential);
            return Serialize(storedQueryForms);
        }

        /// <summary>
        /// The result has the shape {"storedQueryForms":[...]} with one object per form, so an
        /// empty list gives an empty array.
        /// </summary>
        private JsonContent Serialize(List<StoredQueryForm> storedQueryForms)
        {
            var storedFormsJsonObject = new JSONObject();
            var listStoredQueryForms = new JSONArray();

            foreach (var storedQueryForm in storedQueryForms)
            {
                var storedQueryFormJsonObject = new JSONObject();
                // idNode is a fresh random GUID on every serialization, so the same form gets a
                // different idNode on each call; id and guid are the fields that identify the
                // form.
                storedQueryFormJsonObject.put("idNode", Guid.NewGuid().ToString());
                storedQueryFormJsonObject.put("id", storedQueryForm.Id);
                storedQueryFormJsonObject.put("guid", storedQueryForm.Guid.ToString());
                // A null Definition becomes an empty JSON object; any other value is parsed as
                // JSON object text rather than emitted as a string.
                storedQueryFormJsonObject.put("definition", new JSONObject(storedQueryForm.Definition ?? "{}"));
                storedQueryFormJsonObject.put("idUser", storedQueryForm.IdUser);
                // Which ExtractIds overload runs depends on the list's element type: users become
                // user ids and groups become group ids.
                storedQueryFormJsonObject.put("users", ExtractIds(storedQueryForm.UsersToShareWith));
                storedQueryFormJsonObject.put("groups", ExtractIds(storedQueryForm.GroupsToShareWith));
                // The owner field carries the form's Editable flag.
                storedQueryFormJsonObject.put("owner", storedQueryForm.Editable);
                storedQueryFormJsonObject.put("notMigratedUrl", storedQueryForm.DataForNoMigrated);
                listStoredQueryForms.put(storedQueryFormJsonObject);
            }

            storedFormsJsonObject.put("storedQueryForms", listStoredQueryForms);
            return new JsonContent(storedFormsJsonObject);
        }

        /// <summary>
        /// A null list yields an empty array; user ids are added unchanged.
        /// </summary>
        private JSONArray ExtractIds(List<StoredQueryFormUser> userIds)
        {
            var array = new JSONArray();
            if(userIds != null)
            {
                for (var i = 0; i < userIds.Count; i++)
                {
                    array.Add(userIds[i].IdUser);
                }
            }
            return array;
        }

        /// <summary>
        /// Unlike the user overload, group ids are converted to strings, so a group id of 7 is
        /// emitted as "7".
        /// </summary>
        private JSONArray ExtractIds(List<StoredQueryFormGroup> groupIds)
        {
            var array = new JSONArray();
            if (groupIds != null)
            {
                for (var i = 0; i < groupIds.Count; i++)
                {
                    array.Add(groupIds[i].IdGroup.ToString());
                }
            }
            return array;
        }

        [HttpDelete]
        [Route("{idStoredQueryForm}")]
        public JsonContent DeleteStoredQueryForm(int idStoredQueryForm)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            var result = _businessFacade.DeleteStoredQueryForm(credential, idStoredQueryForm);
            return new JsonContent(Serializer.SerializeValue("response", result));
        }

        [HttpPost]
        [Route("")]
        public JsonContent CreateStoredQueryForm(FormDataCollection formData)
        {
            // Users and groups are passed to the facade as raw form strings, with an empty string
            // as the default.
            var guid = formData.GetFormValue("guid", true, Guid.Empty);
            var definition = formData.GetFormValue<string>("definition", true, null);
            var users = formData.GetFormValue("users", false, string.Empty);
            var groups = formData.GetFormValue("groups", false, string.Empty);

            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            // Passing id 0 is the only difference from the update call to the same save method.
            var result = _businessFacade.SaveStoredQueryForm(credential, 0, guid, definition, users, groups);

            return new JsonContent(Serializer.SerializeValue("response", result));
        }


        [HttpPost]
        [Route("QueriesByUser")]
        public JsonContent QueriesByUser([FromBody]FormDataCollection formData)
        {
            var guidUser = formData.GetFormValue<string>("guidUser", true, null);

            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            // Guid.Parse throws a FormatException if guidUser is not a well-formed GUID, and the
            // lookup uses only that parsed id.
            List<StoredQueryForm> storedQueryForms = _businessFacade.GetQueriesByUser(Guid.Parse(guidUser));

            return Serialize(storedQueryForms);
        }

        [HttpPost]
        [Route("TransferQueries")]
        public IHttpActionResult TransferQueries([FromBody] FormDataCollection formData)
        {
            var guidUserSource = formData.GetFormValue<string>("guidUserSource", true, null);
            var guidUserTarget = formData.GetFormValue<string>("guidUserTarget", true, null);

            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            // Both user ids must parse as GUIDs; the caller's credential goes to the facade with
            // them.
            var result = _businessFacade.TransferStoredQueriesFromOwner(Guid.Parse(guidUserSource), Guid.Parse(guidUserTarget), credential);
            // A false result returns 500 and anything else returns 202 Accepted, with the facade's
            // description as the body in both cases.
            return result.result == false ? Content(HttpStatusCode.InternalServerError, result.description) : Content(HttpStatusCode.Accepted, result.description);
        }

        [HttpPut]
        [Route("")]
        public JsonContent UpdateStoredQueryForm(FormDataCollection formData)
        {
            // The form's id is read here, as is its guid, definition, users and groups, as for
            // create.
            var id = formData.GetFormValue("id", true, 0);
            var guid = formData.GetFormValue("guid", true, Guid.Empty);
            var definition = formData.GetFormValue<string>("definition", true, null);
            var users = formData.GetFormValue("users", false, string.Empty);
            var groups = formData.GetFormValue("groups", false, string.Empty);

            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            var result = _businessFacade.SaveStoredQueryForm(credential, id, guid, definition, users, groups);

            return new JsonContent(Serializer.SerializeValue("response", result));
        }

    }
}

/*
 * Exposes user filter endpoints that query the injected filter facade and hand the results to a
 * serializer that builds responses with the library's own JSON types. The list endpoint fetches
 * three filter sets for one user and nests them under Preferences and AllOptions. The process
 * endpoint wraps one filter set under process. The search endpoint turns query-string values into
 * a parameter object and a page request, then serializes the matched users under users. Filter
 * sets in all these responses become arrays of id and displayName pairs through one shared helper.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.UserFilters.Facade;
using PrireNor.Web.Services.Rest.UserFilters.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Prirenor.Diagnostics.Tracer.Provider.Tracer;
using Prirenor.Injection.Attributes;
using Prirenor.Interfaces.UserDelegate;
using Prirenor.Metadata;
using Prirenor.Services.WebApp.Interfaces.ManageException;
using Prirenor.UtilCommon.JSON;
using System.Collections.Generic;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.UserFilter
{
    /// <summary>
    /// Class related to services for Preferences
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/UserFilters")]
    public class UserFilterRestController : ApiController
    {
        private readonly IUserFiltersHandlerFacade _businessFacade;
        private readonly IAuthenticationService _authentication;
        /// <summary>
        /// Builds each response; which of its three overloads runs is chosen by the argument types
        /// passed.
        /// </summary>
        private readonly IUserFiltersSerializer _serializer;

        public UserFilterRestController(IUserFiltersHandlerFacade businessFacade, IAuthenticationService authentication, IUserFiltersSerializer serializer)
        {
            _businessFacade = businessFacade;
            _authentication = authentication;
            _serializer = serializer;
        }

        /// <summary>
        /// Gets the list of filter information.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("")]
        public JsonContent GetListUserFilter(int idUser = 0)
        {
            // idUser comes from the query string and defaults to 0 when absent; the same id is
            // sent to all three facade calls.
            List<UserFiltersInfo> preferences = this._businessFacade.GetPreferencesUserFilters(idUser);
            List<UserFiltersInfo> preferencesAll = this._businessFacade.GetAllUserFilters(idUser);
            List<UserFiltersInfo> preferencesUser = this._businessFacade.GetUserFilters(idUser);
            // Argument order matters: the serializer takes default preferences, then the user's
            // filters, then all options, which is not the order the lists were fetched in.
            var result = _serializer.Serialize(preferences, preferencesUser, preferencesAll);
            return result;
        }

        [HttpGet]
        [Route("{idUser}/process")]
        public JsonContent GetListUserProcess(int idUser = 0)
        {
            // Here idUser is bound from the path segment, and the response is an object whose
            // process key holds this set's element array.
            UserFiltersInfo preferenceUser = this._businessFacade.GetUserProcessFilters(idUser);
            var result = _serializer.Serialize(preferenceUser);
            return result;
        }

        [HttpGet]
        [Route("SearchUser")]
        public JsonContent SearchUsers(int idUser = 0, string userName ="", string fullName = "", string domain="", string roles = "", string skills = "", string locations = "", string positions = "", int pag = 1, int pagSize = 10, string orderType = "", string orderField = ""
        )
        {
            // Without query values this asks for page 1 with 10 rows; both numbers are passed to
            // the facade as received.
            PaginationInfo pagination = new PaginationInfo
            {
                PageSize = pagSize,
                CurrentPage = pag,
            };
            // Every list starts empty so the facade gets non-null collections even when no
            // criteria are sent; Areas is never filled from the request.
            UserParamters userParam = new UserParamters
            {
                IdUser = idUser,
                UserName = userName,
                FullName = fullName,
                Domain = domain,
                Locations = new System.Collections.ArrayList(),
                Areas = new System.Collections.ArrayList(),
                Roles = new System.Collections.ArrayList(),
                Skills = new System.Collections.ArrayList(),
                Positions = new System.Collections.ArrayList(),
            };
            // Each criterion arrives as the text of a JSON array of ids, e.g. roles=[3,7] adds 3
            // and 7 to Roles, and an empty string skips parsing. Elements that Convert.ToInt32
            // cannot turn into an int throw and fail the request.
            if (roles.Length > 0)
            {
                Prirenor.UtilCommon.JSON.JSONArray groupArray = new Prirenor.UtilCommon.JSON.JSONArray(roles);
                for (int i = 0; i < groupArray.length(); i++)
                {
                    userParam.Roles.Add(System.Convert.ToInt32(groupArray.get(i)));
                }
            }
            // Skills, locations and positions follow the same pattern as roles, each filling its
            // own list.
            if (skills.Length > 0)
            {
                Prirenor.UtilCommon.JSON.JSONArray groupArray = new Prirenor.UtilCommon.JSON.JSONArray(skills);
                for (int i = 0; i < groupArray.length(); i++)
                {
                    userParam.Skills.Add(System.Convert.ToInt32(groupArray.get(i)));
                }
            }
            if (locations.Length > 0)
            {
                Prirenor.UtilCommon.JSON.JSONArray groupArray = new Prirenor.UtilCommon.JSON.JSONArray(locations);
                for (int i = 0; i < groupArray.length(); i++)
                {
                    userParam.Locations.Add(System.Convert.ToInt32(groupArray.get(i)));
                }
            }
            if (positions.Length > 0)
            {
                Prirenor.UtilCommon.JSON.JSONArray groupArray = new Prirenor.UtilCommon.JSON.JSONArray(positions);
                for (int i = 0; i < groupArray.length(); i++)
                {
                    userParam.Positions.Add(System.Convert.ToInt32(groupArray.get(i)));
                }
            }

            // The facade applies the filters and paging; only the returned list of users reaches
            // the serializer.
            var preferencesUsers = this._businessFacade.GetSearchUsers(userParam, pagination);
            JsonContent result = _serializer.Serialize(preferencesUsers);

            return result;
        }

    }

    /// <summary>
    /// Turns filter and user lists into JsonContent using the library JSONObject and JSONArray
    /// types.
    /// </summary>
    [DefaultInterfaceImplementation]
    public class UserFiltersSerializer : IUserFiltersSerializer
    {
        public JsonContent Serialize(List<UserFiltersInfo> preferences,
            List<UserFiltersInfo> preferencesUser, List<UserFiltersInfo> preferencesAll)
        {
            // A single object receives both sections, Preferences first and then AllOptions.
            Prirenor.UtilCommon.JSON.JSONObject jsonObj = new Prirenor.UtilCommon.JSON.JSONObject();
            SerializePreferencesUser(preferences, preferencesUser, jsonObj);
            SerializeAllPreferences(preferencesAll, jsonObj);
            return new JsonContent(jsonObj);
        }

        public JsonContent Serialize(UserFiltersInfo processUser)
        {
            // processUser must not be null, since its element list is read straight away.
            JSONArray jsonArr = SerializeArrayFilters(processUser.GetElements);
            JSONObject jsonObject = new JSONObject();
            jsonObject.put("process", jsonArr);
            return new JsonContent(jsonObject);
        }

        public JsonContent Serialize(List<UserInfo> result)
        {
            JSONObject jsonObject = new JSONObject();
            JSONArray arrUser = this.SerializeArrayUsers(result);
            jsonObject.put("users", arrUser);
            return new JsonContent(jsonObject);
        }

        private JSONArray SerializeArrayUsers(List<UserInfo> result)
        {
            // Each user becomes one object in input order; an empty list gives an empty array.
            var jsonArrUser = new JSONArray();

            foreach (var data in result)
            {
                var jsonObjUser = new JSONObject();
                jsonObjUser.put("user", data.UserName);
                jsonObjUser.put("userName", data.UserFullName);
                jsonObjUser.put("idUser", data.IdUser);
                jsonObjUser.put("domain", data.Domain);
                jsonObjUser.put("email", data.SEmail);
                jsonObjUser.put("enableExpireAccount", data.BEnabled);
                jsonObjUser.put("enabled", data.BEnabled);
                jsonObjUser.put("enabledForAssignation", data.BEnabledForAssignation);
                jsonArrUser.put(jsonObjUser);

            }
            return jsonArrUser;
        }

        private void SerializeAllPreferences(List<UserFiltersInfo> preferencesAll, JSONObject jsonReturn)
        {
            var aux = new JSONObject();
            // Each filter set becomes a key named by its Property, e.g. a set with Property roles
            // and two elements yields roles holding two id and displayName objects.
            foreach (var preference in preferencesAll)
            {

                var jsonArr = SerializeArrayFilters(preference.GetElements);
                aux.put(preference.Property, jsonArr);
            }
            jsonReturn.put("AllOptions", aux);
        }

        private void SerializePreferencesUser(List<UserFiltersInfo> preferences, List<UserFiltersInfo> preferencesUser,
            JSONObject jsonReturn)
        {
            // Default preferences and the user's own filters share one object keyed by Property;
            // the user loop runs second, so its puts follow any default put under the same key.
            var aux = new JSONObject();
            foreach (UserFiltersInfo preference in preferences)
            {
                var jsonArr = SerializeArrayFilters(preference.GetElements);
                aux.put(preference.Property, jsonArr);
            }
            foreach (UserFiltersInfo preference in preferencesUser)
            {
                var jsonArr = SerializeArrayFilters(preference.GetElements);
                aux.put(preference.Property, jsonArr);
            }
            jsonReturn.put("Preferences", aux);
        }

        private JSONArray SerializeArrayFilters(List<ElementFilter> elements)
        {
            var jsonArr = new JSONArray();
            foreach (var element in elements)
            {
                var aux = new JSONObject();
                aux.put("id", element.Id);
                // A null DisplayName is written as an empty string, so every entry carries both
                // keys.
                aux.put("displayName", element.DisplayName ?? "");
                jsonArr.put(aux);
            }

            return jsonArr;

        }
    }
}

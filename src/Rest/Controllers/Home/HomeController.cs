/*
 * Serves the current user's favorite cases over REST: one endpoint returns their count and another
 * returns one page of them. Each call resolves the caller's credential, asks the home handler
 * facade for data, and turns the result into JSON; the paged result is rebuilt by hand as rows
 * with totals, each row's two-dimensional cell grid flattened into one fields array.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.HomeHandler.Facade;
using PrireNor.Web.Services.Rest.HomeHandler.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Prirenor.UtilCommon.JSON;
using LanguageExt;
using Newtonsoft.Json;

namespace PrivaTo.Rest.Controllers.Home
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Home")]
    public class HomeController : ApiController
    {
        private readonly IAuthenticationService _authentication;
        private readonly IHomeHandlerFacade _businessFacade;

        public HomeController(IAuthenticationService authentication, IHomeHandlerFacade businessFacade)
        {
            _authentication = authentication;
            _businessFacade = businessFacade;
        }

        /// <summary>
        ///  REST method that returns the number of user favorites
        /// </summary>
        /// <returns>The JSON containing the count of favorite cases</returns>
        /// <example>{
        ///            "count": 101
        ///         }</example>
        [HttpGet]
        [Route("MyFavorites/Count")]
        public JsonContent FavoritesCount()
        {
            // The credential identifies whose favorites are counted and is passed straight to the
            // facade.
            var userCredential = _authentication.GetCurrentCredential(HttpContext.Current);
            int favorites = _businessFacade.FavoritesCount(userCredential);
            return new JsonContent(Serializer.SerializeValue("count", favorites));
        }

        /// <summary>
        ///  REST method that returns user favorites by pagination
        /// </summary>
        /// <param name="page">Requested page number</param>
        /// <param name="pageSize">Requested page size</param>
        /// <returns>The JSON containing the array of favorits cases, total number of records, total of pages and current page </returns>
        /// <example>{
        ///            "rows": [
        ///                {
        ///                    "idCase": 1,
        ///                    "idWfClass": "b09445f0-0146-4231-8bab-6e7f60fe91f3",
        ///                    "fields": [
        ///                           "Case label",
        ///                           "Case number",
        ///                           "22/09/2010"
        ///                           ]
        ///                }
        ///             ],
        ///            "totalRecords": 101,
        ///            "totalPages": 11,
        ///            "currentPage": 3
        ///         }</example>
        [HttpGet]
        [Route("MyFavorites")]
        public JsonContent MyFavorites(int page = 1, int pageSize = 10)
        {
            // Omitted query values fall back to page 1 and 10 per page; they go to the facade
            // unchecked, so zero or negative values reach it as given.
            var userCredential = _authentication.GetCurrentCredential(HttpContext.Current);
            DataResponse result = _businessFacade.MyFavorites(userCredential, page, pageSize);
            return Serialize(result);
        }

        /// <summary>
        /// Copies the paging totals across unchanged and replaces the rows with their flattened
        /// form from SerializeDetail.
        /// </summary>
        private JsonContent Serialize(DataResponse result)
        {
            var caseResult = new JSONObject();
            JSONArray rows = SerializeDetail(result.Rows);
            caseResult.put("rows", rows);
            caseResult.put("totalRecords", result.TotalRecords);
            caseResult.put("totalPages", result.TotalPages);
            caseResult.put("currentPage", result.CurrentPage);
            return new JsonContent(caseResult);
        }

        private JSONArray SerializeDetail(List<Fields> fields)
        {
            var rows = new JSONArray();
            // Declared once and reused for every cell; each assignment overwrites it before it is
            // stored.
            object value = "";

            foreach (Fields field in fields)
            {
                var fieldsArray = new JSONArray();
                var caseObj = new JSONObject();
                caseObj.put("idCase", field.IdCase);
                caseObj.put("idWfClass", field.IdWfClass);

                // The grid is read row by row, so a 2×3 grid yields six entries in the order
                // [0,0], [0,1], [0,2], [1,0], [1,1], [1,2], and the row boundaries are lost in the
                // flat fields array.
                CellVo[,] data = field.Rows;

                // Looping from GetLowerBound to GetUpperBound instead of assuming zero-based
                // lengths also handles arrays created with non-zero lower bounds.
                int upper0 = data.GetUpperBound(0);
                int upper1 = data.GetUpperBound(1);

                for (int i = data.GetLowerBound(0); i <= upper0; i++)
                {
                    for (int j = data.GetLowerBound(1); j <= upper1; j++)
                    {
                        // Every cell must be non-null, since CustomValue is read without a check.
                        value = data[i, j].CustomValue;
                        // Serialize GUID and DateTime values as strings
                        if (value is Guid || value is DateTime) value = Convert.ToString(value);
                        // Values other than Guid and DateTime are stored unchanged.
                        fieldsArray.put(value);
                    }
                }
                caseObj.put("fields", fieldsArray);
                rows.put(caseObj);
            }
            return rows;
        }
    }
}

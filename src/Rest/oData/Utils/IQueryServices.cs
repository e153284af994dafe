/*
 * Query form services: list the available query cases, read a form's parameters, run a paged
 * search, and correct the search types and values of a render control.
 */
using Prirenor.Metadata.Entities.Reports;
using PrireNor.Web.Interfaces.Reports.Model;
using Newtonsoft.Json.Linq;
using System;
using PrireNor.Defs;
using PrireNor.Render.JQuery.Model.Controls;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IQueryServices
    {
        JArray GetAvailableQueryCases(ICredential credential);
        JArray GetQueryParameters(ICredential credential, Guid queryFormId);
        /// <summary>
        /// numberOfRows and pageNumber select one page, and count comes back through an out
        /// argument.
        /// </summary>
        JArray ExecuteQueryFormSearch(ICredential credential, Guid queryFormId, string parameters, int numberOfRows, int pageNumber, out int count, bool includeRecompileOption, bool showDisabledInstances);
        bool CorrectSearchTypeAndValues(object[] parameters, BasicControl render, string contextXPath, Guid? entityGuid = null);
    }
}

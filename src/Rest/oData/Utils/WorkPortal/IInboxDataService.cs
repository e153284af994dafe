using PrireNor.Defs;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace PrivaTo.Rest.oData.Utils.WorkPortal
{
    /// <summary>
    /// Use the inbox data service to get the inbox info.
    /// </summary>
    public interface IInboxDataService
    {
        /// <summary>
        /// Get the inbox data passing the filters, orderby, skip, top, credential.
        /// </summary>
        /// <param name="credential">credential object invoveld</param>
        /// <param name="processId">process id. Optional parameter</param>
        /// <param name="bringValuesForDefaultColumns">If you want only the headers and counts, pass '$rowlimit' = 0  in odata request</param>
        /// <param name="filter">filters</param>
        /// <param name="orderby">order by</param>
        /// <param name="skip">skip</param>
        /// <param name="top">Top</param>
        /// <param name="letTheFrameworkDoTheJob">Records found exceed the $rowlimi, so you have to skip the framework</param>
        /// <param name="count">Total number of records</param>
        /// <returns></returns>
        JArray GetInboxData(ICredential credential, Guid? processId, bool bringValuesForDefaultColumns, string filter, string orderby, int skip, int top, out bool letTheFrameworkDoTheJob, out int count);

        /// <summary>
        /// Get the cases
        /// <para>This use too a new parameter with ProcessesId to filter the result per processes.</para>
        /// </summary>
        /// <param name="credential">credential object invoveld</param>
        /// <param name="processId">process id. Optional parameter</param>
        /// <param name="bringValuesForDefaultColumns">If you want only the headers and counts, pass '$rowlimit' = 0  in odata request</param>
        /// <param name="filter">filters</param>
        /// <param name="orderby">order by</param>
        /// <param name="skip">skip</param>
        /// <param name="top">Top</param>
        /// <param name="letTheFrameworkDoTheJob">Records found exceed the $rowlimi, so you have to skip the framework</param>
        /// <param name="count">Total number of records</param>
        /// <param name="guidProcessesToFilter">List of Guids define the ids procesos you want to filter in the results.</param>
        /// <returns></returns>
        JArray GetCases(ICredential credential, Guid? processId, bool bringValuesForDefaultColumns, string filter, string orderby, int skip, int top, out bool letTheFrameworkDoTheJob, out int count, List<string> guidProcessesToFilter = null);
    }
}

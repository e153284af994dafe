/*
 * Inbox and case queries that return JSON arrays and report a count through an out argument. They
 * cover search by case number, pending activities of a case, pending cases with or without work
 * items, and case report business data. A caller-supplied query definition drives the pending and
 * report queries. BuildCasesWithWorkitemsResponse turns an already run query result into a JArray.
 */
using PrireNor.Defs;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.WFES;
using PrireNor.WFES.ProcessEngine.Entities;
using Prirenor.Metadata.Entities.Treds;
using Prirenor.Metadata.Interface;
using Prirenor.Metadata.Process;
using Prirenor.Metadata.Workportals;
using Prirenor.WorkportalServices.Rest.V2.ProcessesHandler.Services;
using Newtonsoft.Json.Linq;
using System;
using PrireNor.EntityManager;
using PrireNor.Web.Interfaces.QueryEngine.Result;
using PrireNor.DA.Defs;
using PrireNor.Web.Interfaces.Forms.Model;
using PrivaTo.Rest.oData.ValueObjects;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IInboxServices
    {
        JArray SearchByCaseNumber(ICredential credential, string caseNumber, int skip, int top, out int count, bool allUsers);
        JArray GetPendingActivities(ICredential credential, int skip, int top, int idCase, out int count);
        JArray GetPendingCasesWithWorkitems(ICredential credential, QueryDefinition queryDefinition, out int count, bool showBusinessData = true);
        JArray GetPendingCases(ICredential credential, QueryDefinition queryDefinition, out int count, bool showBusinessData = true);
        /// <summary>
        /// Overload that adds an entity and a JArray of XPaths. The shorter overload below takes
        /// neither.
        /// </summary>
        JArray GetCasesODataReportBusinessData(ICredential credential, QueryDefinition queryDefinition, CEntity entity, JArray xpaths, out int count, bool showBusinessData = true);
        JArray GetCasesODataReportBusinessData(ICredential credential, QueryDefinition queryDefinition, out int count, bool showBusinessData = true);
        /// <summary>
        /// Returns both results through out arguments: the process entity guid and its surrogate
        /// key for the given case.
        /// </summary>
        void GetProcessEntityInformationFromIdCase(long idCase, ICredential credential, out Guid processEntityGuid, out long processSurrogateKeyValue);
        JArray BuildCasesWithWorkitemsResponse(QueryResultsHandler queryResult, out int count, bool showBusinessData = true);
    }
}

/*
 * Process definition lookups. Untyped ArrayLists are returned for filtered process lists and for
 * all definitions matching a credential and status, and one definition is returned by id.
 */
using System;
using System.Collections;
using Prirenor.Metadata.Entities.Categories;
using Prirenor.Metadata.Entities.Searches;
using Prirenor.Metadata.Entities.Shortcuts;
using Prirenor.Metadata.Entities.Treds;
using Prirenor.Metadata.Process;
using Prirenor.Metadata.Workportals;
using PrireNor.Authentication;
using PrireNor.Defs;
using PrireNor.Defs.WFES;
using PrireNor.WFES;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Interfaces.QueryEngine.Result;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.UserFilters.Model.ValueObject;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IWorkflowServicesUtility
    {
        ArrayList GetProcesses(CProcessFilters filters);
        /// <summary>
        /// Takes the concrete CCredential type rather than the ICredential interface used by the
        /// other services here.
        /// </summary>
        ArrayList GetAllProcessDefinitionList(CCredential credential, EStatus status);
        CProcessDefinition GetProcessDefinition(Guid processId);
    }
}

/*
 * Workflow engine operations: read process definitions and cases, read the user profile, create
 * cases, and move a case forward or save an activity. Case creation takes two Hashtable contexts
 * plus JSON parameters. DoNext and SaveActivity each return a process state value object.
 */
using PrireNor.Authentication;
using PrireNor.Defs;
using PrireNor.Defs.WFES;
using PrireNor.EntityManager;
using PrireNor.WFES;
using PrireNor.WFES.ProcessEngine.Entities;
using Prirenor.Metadata.Entities.Actions;
using Prirenor.Metadata.Entities.Categories;
using Prirenor.Metadata.Entities.Searches;
using Prirenor.Metadata.Entities.Shortcuts;
using Prirenor.Metadata.Entities.Treds;
using Prirenor.Metadata.Process;
using Prirenor.Metadata.Workportals;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Interfaces.QueryEngine.Result;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.UserFilters.Model.ValueObject;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using Prirenor.WorkportalServices.Rest.V2.ProcessesHandler.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Forms.Model;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IWorkflowServices
    {
        /// <summary>
        /// Returns an untyped ArrayList, so callers must cast its items.
        /// </summary>
        ArrayList GetProcessDefinitionList();
        CProcessDefinition GetProcessDefinition(Guid processId);
        CProcessDefinition GetProcessDefinitionByProcessIdWithoutException(Guid processId);
        UserVO GetUserProfile();
        /// <summary>
        /// The overload below adds an organization id for the new case.
        /// </summary>
        Case CreateCase(Guid processId, ICredential credential, Hashtable accumulatedContext, Hashtable initAccumulatedContext, JToken parameters);
        Case CreateCase(Guid processId, ICredential credential, Hashtable accumulatedContext, Hashtable initAccumulatedContext, JToken parameters, int organizationIdNewCase);
        /// <summary>
        /// Identifies the step by task id, while SaveActivity below uses a work item id.
        /// </summary>
        CProcessStateVO DoNext(ICredential credential, Guid processGuid, Guid formGuid, int idCase, int idTask, JToken parameters);
        int GetProcessEntityId(Guid idWfClass, ICredential credential);
        /// <summary>
        /// idCase is a string here, unlike the int case ids elsewhere in this interface.
        /// </summary>
        ArrayList GetCases(string processName, ICredential credential, string idCase);
        /// <summary>
        /// Returns tree categories of processes. The credential argument is optional.
        /// </summary>
        List<TreeCategory> GetProcessByUser(ICredential requestedUserCredential = null);
        Guid GetProcessDefinitionApplicationGuid(Guid processId);
        CProcessStateVO SaveActivity(ICredential credential, Guid processGuid, Guid formGuid, int idCase, long workItemId, JToken parameters);
    }
}

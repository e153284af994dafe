// Stand-in for the missing product library PrireNor.Web.Interfaces.Forms.QueryForms: the query forms
// (search forms) and their parameters.
using System;
using System.Collections.Generic;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Forms.QueryForms
{
    public partial interface IQueryFormsManager
    {
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class QueryFormsManager : IQueryFormsManager
    {
    }
}

namespace PrireNor.Web.Interfaces.Forms.QueryForms
{
    using System.Linq;
    using PrireNor.Defs;
    using PrireNor.Web.Interfaces.Forms.Model;
    using PrireNor.Web.Interfaces.QueryEngine.Model;
    using PrireNor.Web.Interfaces.QueryEngine.Result;

    /// <summary>What a query form searches.</summary>
    public enum QueryFormType
    {
        Case,
        Entity
    }

    public partial interface IQueryFormsManager
    {
        /// <summary>The cases (with their pending workitems) whose process entity row matches the parameters (xpath = value).</summary>
        QueryResultsHandler SearchCasesWithAvoidPlanAndLiveProcesses(int numberOfRows, int pageNumber, Guid contextEntityGuid, bool includeAllUsers,
            List<ParameterVo> parameters, ICredential credential, bool includeRecompileOption, bool showDisabledInstances, bool avoidPlansAndLiveProcesses);
    }

    public partial class QueryFormsManager
    {
        public QueryResultsHandler SearchCasesWithAvoidPlanAndLiveProcesses(int numberOfRows, int pageNumber, Guid contextEntityGuid, bool includeAllUsers,
            List<ParameterVo> parameters, ICredential credential, bool includeRecompileOption, bool showDisabledInstances, bool avoidPlansAndLiveProcesses)
        {
            var ids = new List<int>();
            foreach (var record in Stubs.ProcessEngine.Cases())
            {
                var process = Stubs.ProcessEngine.FindProcess(record.ProcessId);
                if (process == null || (contextEntityGuid != Guid.Empty && process.EntityGuid != contextEntityGuid))
                {
                    continue;
                }

                if (!includeAllUsers && credential != null && !Stubs.ProcessEngine.IsParticipant(record, credential.UserId))
                {
                    continue;
                }

                var row = Stubs.EntityData.Row(process.EntityGuid.ToString(), record.SurrogateKey);
                var matches = (parameters ?? new List<ParameterVo>()).Where(p => p.Value != null && !string.IsNullOrEmpty(p.Xpath)).All(p =>
                {
                    var cell = row?[p.Xpath.Split('.').Last()];
                    var text = cell == null ? null : cell.ToString();
                    return text != null && text.IndexOf(Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase) >= 0;
                });
                if (matches)
                {
                    ids.Add(record.Id);
                }
            }

            var definition = new QueryDefinition();
            definition.AddExactSearchParameter("idCase", ids.Count == 0 ? "-1" : string.Join(",", ids));
            definition.Configuration.Page = pageNumber > 0 ? pageNumber : 1;
            definition.Configuration.PageSize = numberOfRows > 0 ? numberOfRows : 20;
            return new PrireNor.Web.Interfaces.QueryEngine.QueryFacade().ExecuteQuery(PrireNor.WFES.Query.EQueryClass.Cases, definition, credential,
                PrireNor.WFES.Query.CultureInformation.InvariantCulture());
        }
    }
}

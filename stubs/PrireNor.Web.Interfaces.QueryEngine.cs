// Stand-in for the missing product library PrireNor.Web.Interfaces.QueryEngine: the query facade that
// runs a query definition over the cases, workitems and entity data held in memory. A case query's tables
// (CASETABLE, TASKTABLE) hold the cases of the current page.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using PrireNor.Defs;
using PrireNor.EntityManager;
using PrireNor.WFES.Query;
using PrireNor.WFES.Query.Facade;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Interfaces.QueryEngine.Result;

namespace PrireNor.Web.Interfaces.QueryEngine
{
    // EQueryClass lives in PrireNor.WFES.Query (stubs/PrireNor.WFES.Query.cs): every caller imports that
    // namespace, and SearchController imports only that one; a second copy here would be ambiguous.

    public partial interface IQueryFacade
    {
        QueryResultsHandler ExecuteQuery(EQueryClass queryClass, QueryDefinition definition, ICredential credential, CultureInformation culture);

        QueryResultsHandler ExecuteQuery(EQueryClass queryClass, QueryDefinition definition, ICredential credential, CultureInformation culture, CultureInformation displayCulture);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class QueryFacade : IQueryFacade
    {
        public QueryResultsHandler ExecuteQuery(EQueryClass queryClass, QueryDefinition definition, ICredential credential, CultureInformation culture) =>
            ExecuteQuery(queryClass, definition, credential, culture, culture);

        /// <summary>An entity query reads the entity's rows; the other classes read the cases (and, for the inbox, the
        /// pending workitems of the user) of the process engine. Exact, approximate and range parameters filter the rows.</summary>
        public QueryResultsHandler ExecuteQuery(EQueryClass queryClass, QueryDefinition definition, ICredential credential, CultureInformation culture, CultureInformation displayCulture)
        {
            return definition is EntityQueryDefinition entityQuery
                ? EntityRows(entityQuery)
                : CaseRows(queryClass, definition, credential);
        }

        private static QueryResultsHandler EntityRows(EntityQueryDefinition definition)
        {
            var entity = CEntityManager.GetEntity(definition.IdEntity);
            var xpaths = definition.OutputXPaths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (xpaths.Count == 0)
            {
                xpaths = entity.Attributes.Select(a => a.Name).ToList();
            }

            var columns = xpaths.Select(x => new ResultColumnMetadata { FieldName = x, Xpath = x, DisplayName = x }).ToList();
            var rows = new List<List<object>>();
            // The additional where clause ("attribute = value" terms) selects the rows first.
            HashSet<long> selected = null;
            if (!string.IsNullOrWhiteSpace(definition.AdditionalWhereClause))
            {
                selected = new HashSet<long>(PrireNor.EntityManager.Persistence.PersistenceManagerFactory.getDefaultPersistenceManager()
                    .getEntities(entity.Name, definition.AdditionalWhereClause, 0, true).Cast<PrireNor.PAL.BaseEntity>().Select(b => b.SurrogateKey));
            }

            foreach (var row in Stubs.EntityData.Rows(entity.GuidEnt.ToString()) ?? new List<JObject>())
            {
                if (selected != null && !selected.Contains((long?)row["surrogateKey"] ?? 0))
                {
                    continue;
                }

                Func<string, object> value = name =>
                {
                    var token = row[(name ?? string.Empty).Split('.').Last()]
                        ?? row.Properties().FirstOrDefault(p => string.Equals(p.Name, (name ?? string.Empty).Split('.').Last(), StringComparison.OrdinalIgnoreCase))?.Value;
                    return token == null || token.Type == JTokenType.Null ? null : (token as JValue)?.Value ?? token.ToString();
                };
                if (!Matches(definition, value))
                {
                    continue;
                }

                var values = new List<object> { (long?)row["surrogateKey"] ?? 0 };
                values.AddRange(xpaths.Select(value));
                rows.Add(values);
            }

            return new QueryResultsHandler(columns, rows, definition.Configuration.PageSize, definition.Configuration.Page);
        }

        private static readonly string[] CaseColumns =
        {
            "idcase", "radnumber", "idworkflow", "guidwfclass", "wfclsdisplayname", "idcasestate", "cascreationdate", "cassolutiondate",
            "guidadhocprocess", "idplan", "idworkitem", "idtask", "taskdisplayname", "wiestimatedsolutiondate", "wiexpirydate", "fullname",
            "username", "idtasktype", "locationname", "idworkitemstate", "planname", "currenttask"
        };

        /// <summary>The captions of the case columns (the names of the inbox's internal columns).</summary>
        private static readonly Dictionary<string, string> CaseColumnCaptions = new Dictionary<string, string>
        {
            ["radnumber"] = "CaseNumber",
            ["idcasestate"] = "State",
            ["wfclsdisplayname"] = "ProcessName",
            ["cascreationdate"] = "StartDate",
            ["wiestimatedsolutiondate"] = "DueDate",
            ["currenttask"] = "Activity",
            ["cassolutiondate"] = "SolutionDate"
        };

        private static QueryResultsHandler CaseRows(EQueryClass queryClass, QueryDefinition definition, ICredential credential)
        {
            var columns = CaseColumns.Select(c => new ResultColumnMetadata { FieldName = c, Xpath = c, DisplayName = CaseColumnCaptions.TryGetValue(c, out var caption) ? caption : c }).ToList();
            var rows = new List<List<object>>();
            var data = new DataSet();
            var caseTable = data.Tables.Add("CASETABLE");
            foreach (var c in new[] { "IDCASE", "GUIDWFCLASS", "CASECLOSED", "guidAdHocProcess", "RADNUMBER", "CASCREATIONDATE", "CASSOLUTIONDATE", "WFCLSDISPLAYNAME", "idplan", "planname" })
            {
                caseTable.Columns.Add(c, typeof(object));
            }

            var taskTable = data.Tables.Add("TASKTABLE");
            foreach (var c in new[] { "idCase", "guidTask", "guidAdHocTask", "activityPlanName", "idWorkItem", "idTask", "taskName", "taskDisplayName", "TaskState", "wiEstimatedSolutionDate", "entryDate", "idUser" })
            {
                taskTable.Columns.Add(c, typeof(object));
            }

            var inbox = queryClass == EQueryClass.Inbox || queryClass == EQueryClass.ByTask || queryClass == EQueryClass.ByActivity;
            // A workitem id ("Workitem_Id", the inbox's id) keeps the rows of those workitems.
            var workItemIds = definition.Parameters.Where(p => Normalize(p.Name) == "workitemid" && p.Value != null)
                .SelectMany(p => p.Value.ToString().Split(',')).Select(v => v.Trim()).ToList();
            foreach (var record in Stubs.ProcessEngine.Cases())
            {
                var process = Stubs.ProcessEngine.FindProcess(record.ProcessId);
                if (process == null)
                {
                    continue;
                }

                var pending = record.Pending.ToList();
                var current = pending.Select(w => Stubs.ProcessEngine.FindTask(w.TaskId)).FirstOrDefault(t => t != null);
                Func<string, object> caseValue = name =>
                {
                    switch (Normalize(name))
                    {
                        case "idcase": case "caseid": case "caseidcase": case "taskidcase": return record.Id;
                        case "radnumber": case "casenumber": return record.RadNumber;
                        case "idwfclass": case "wfclassid": case "workflowid": case "idworkflow": case "taskidwfclass": case "processid": return process.Id;
                        case "guidwfclass": return process.Guid.ToString();
                        case "status": case "casestate": case "state": case "idcasestate": case "processstatus":
                            return record.IsOpen ? "Running" : record.IsAborted ? "Aborted" : "Completed";
                        case "casecreationdate": case "creationdate": case "casecreationdateindex": return record.Created;
                        case "casesolutiondate": case "solutiondate": case "casesolutiondateindex": return record.Closed;
                        case "caseworkedbyid": case "casecurrentuserid": case "user":
                            // The case's users: its creator and the assignees of its workitems.
                            return new[] { record.CreatorId }.Concat(record.WorkItems.Select(w => w.AssigneeId)).Select(u => u.ToString()).ToList();
                        case "casecurrenttaskstate": case "taskstate": return current == null ? null : "Pending";
                        case "casecreatoruserusername": return Stubs.Users.FindById(record.CreatorId)?.Login;
                        case "workitemid": return pending.Select(w => w.Id.ToString()).ToList();
                        default: return Unmatched;
                    }
                };
                if (!Matches(definition, caseValue))
                {
                    continue;
                }

                caseTable.Rows.Add(record.Id, process.Guid.ToString(), record.IsOpen ? "0" : "1", string.Empty, record.RadNumber, record.Created, record.Closed ?? record.Created.AddMinutes(process.Duration), process.DisplayName, string.Empty, string.Empty);
                foreach (var w in record.WorkItems.Where(w => w.IsPending))
                {
                    var task = Stubs.ProcessEngine.FindTask(w.TaskId);
                    var dueDate = w.EntryDate.AddMinutes(task?.Duration ?? 480);
                    taskTable.Rows.Add(record.Id, task?.Guid.ToString(), string.Empty, string.Empty, w.Id, w.TaskId, task?.Name, task?.DisplayName, dueDate, dueDate, w.EntryDate, w.AssigneeId);
                }

                var items = inbox
                    ? pending.Where(w => queryClass != EQueryClass.Inbox || credential == null || w.AssigneeId == credential.UserId || w.AssigneeId < 0)
                        .Where(w => workItemIds.Count == 0 || workItemIds.Contains(w.Id.ToString())).ToList()
                    : new List<Stubs.WorkItemRecord> { pending.FirstOrDefault() };
                foreach (var w in items)
                {
                    var task = w == null ? current : Stubs.ProcessEngine.FindTask(w.TaskId);
                    var user = w == null ? null : Stubs.Users.FindById(w.AssigneeId);
                    var due = w == null ? (DateTime?)null : w.EntryDate.AddMinutes(task?.Duration ?? 480);
                    rows.Add(new List<object>
                    {
                        w?.Id ?? record.Id,
                        record.Id, record.RadNumber, process.Id, process.Guid.ToString(), process.DisplayName,
                        record.IsOpen ? 1 : record.IsAborted ? 3 : 2, record.Created, record.Closed, string.Empty, string.Empty,
                        w?.Id, task?.Id, task?.DisplayName, due, due, user?.FullName, user?.Login, 1, string.Empty,
                        w == null ? (object)null : w.Taken ? 2 : 1, string.Empty, task?.DisplayName
                    });
                }
            }

            // The rows start with their id: the columns are read one position further.
            foreach (var row in rows)
            {
                row.RemoveAt(0);
            }

            // The tables hold the cases of the current page, as the rows do.
            var result = new QueryResultsHandler(columns, rows, definition.Configuration.PageSize, definition.Configuration.Page, data);
            var onPage = new HashSet<object>(result.GetCurrentPageData().Select(r => r[0]));
            foreach (DataTable table in data.Tables)
            {
                foreach (var r in table.Rows.Cast<DataRow>().Where(r => !onPage.Contains(r[0])).ToList())
                {
                    table.Rows.Remove(r);
                }
            }

            return result;
        }

        private static readonly object Unmatched = new object();

        /// <summary>The ids of the cases a query definition selects.</summary>
        public static HashSet<int> CaseIds(QueryDefinition definition, ICredential credential)
        {
            var all = new QueryDefinition();
            all.Parameters.AddRange(definition.Parameters);
            all.Configuration.PageSize = int.MaxValue;
            var result = CaseRows(EQueryClass.Cases, all, credential);
            return new HashSet<int>(result.Data.Tables["CASETABLE"].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["IDCASE"])));
        }

        private static string Normalize(string name) => (name ?? string.Empty).Replace("_", string.Empty).Replace(".", string.Empty).ToLowerInvariant();

        /// <summary>True when the row passes every parameter whose name it knows (parameters it does not know are not applied).</summary>
        private static bool Matches(QueryDefinition definition, Func<string, object> value)
        {
            foreach (var p in definition.Parameters)
            {
                var actual = value(p.Name);
                if (actual == Unmatched)
                {
                    continue;
                }

                switch (p.Kind)
                {
                    case SearchParameterKind.Exact:
                    case SearchParameterKind.ExactOrNull:
                        if (p.Value == null)
                        {
                            break;
                        }

                        var wanted = p.Value.ToString().Split(',').Select(v => v.Trim()).ToList();
                        if (wanted.Any(v => string.Equals(v, "ALL", StringComparison.OrdinalIgnoreCase)))
                        {
                            break;
                        }

                        var actualValues = actual is IEnumerable<string> many ? many.ToList() : new List<string> { actual == null ? null : Text(actual) };
                        if (actual == null ? p.Kind != SearchParameterKind.ExactOrNull : !wanted.Any(v => actualValues.Any(a => string.Equals(v, a, StringComparison.OrdinalIgnoreCase))))
                        {
                            return false;
                        }

                        break;
                    case SearchParameterKind.Approx:
                        if (p.Value != null && (actual == null || Text(actual).IndexOf(p.Value.ToString(), StringComparison.OrdinalIgnoreCase) < 0))
                        {
                            return false;
                        }

                        break;
                    case SearchParameterKind.Between:
                        if (actual == null || (p.Value != null && Compare(actual, p.Value) < 0) || (p.To != null && Compare(actual, p.To) > 0))
                        {
                            return false;
                        }

                        break;
                }
            }

            return true;
        }

        private static string Text(object value) => value is DateTime d ? d.ToString("s") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

        private static int Compare(object actual, object bound)
        {
            if (actual is DateTime d && DateTime.TryParse(Text(bound), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var b))
            {
                return d.CompareTo(b);
            }

            if (double.TryParse(Text(actual), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var x)
                && double.TryParse(Text(bound), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var y))
            {
                return x.CompareTo(y);
            }

            return string.Compare(Text(actual), Text(bound), StringComparison.OrdinalIgnoreCase);
        }
    }
}

// Stand-in for the missing product library PrireNor.Web.Services.Rest.QueryHandler.Facade: the query
// handler. Case searches run over the process engine's cases (Stubs.ProcessEngine); query-form
// searches run over the rows of the seed entity the query form names (Stubs.EntityData); query
// forms come from seed.json "queryForms", analysis cubes (deleted in memory) from "cubes".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.Authentication;
using PrireNor.Defs;
using PrireNor.Defs.QueryEngine;
using PrireNor.Organization.Users;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Services.Rest.Base.ValueObject;
using PrireNor.Web.Services.Rest.QueryHandler.ValueObject;
using PrireNor.Web.Services.Rest.QueryHandler.Model.ValueObject;
using Prirenor.Injection.Attributes;
using Prirenor.Web.RestServices.Framework.ValueObjects;

namespace PrireNor.Web.Services.Rest.QueryHandler.Facade
{
    public partial interface IQueryHandlerFacade
    {
        List<QueryInfo> GetQuerys(ICredential credential, bool includeAll);
        DeleteCubeActionDummyResponse DeleteCube(ICredential credential, int idCube);
        CasesQueryResult GetTotalCasesByOrganization(CCredential credential, string roles, string skills, string locations);
        CasesQueryResult GetCases(CCredential credential, QueryDefinition query, PaginationInfo paginationInfo, bool eventAsTasks, string orderField, int orderType);
        QueryFormResponse Search(ICredential credential, Guid queryFormGuid, int numberOfRows, int pageNumber, Guid entityGuid, string searchType,
            bool includeAllUsers, string parameters, bool onlyLocalResults, bool compileQueryEngineQueries, bool returnQuerySQL = false);
        List<QueryInfo> GetQueryList(ICredential credential);
        AbstractBinaryStream SearchToExcel(ICredential credential, Guid queryFormGuid, Guid entityGuid, string searchType, bool includeAllUsers, string parameters);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class QueryHandlerFacade : IQueryHandlerFacade
    {
        private static readonly HashSet<int> DeletedCubes = new HashSet<int>();

        public List<QueryInfo> GetQuerys(ICredential credential, bool includeAll)
        {
            return QueryForms();
        }

        public List<QueryInfo> GetQueryList(ICredential credential)
        {
            return QueryForms();
        }

        public DeleteCubeActionDummyResponse DeleteCube(ICredential credential, int idCube)
        {
            var cubes = Stubs.SeedData.Array("cubes").OfType<JObject>().Select(c => (int)c["id"]).ToList();
            lock (DeletedCubes)
            {
                var exists = cubes.Contains(idCube) && !DeletedCubes.Contains(idCube);
                if (exists)
                {
                    DeletedCubes.Add(idCube);
                }
                return new DeleteCubeActionDummyResponse { IdCube = idCube, Deleted = exists, Message = exists ? "Cube deleted." : $"Cube {idCube} does not exist." };
            }
        }

        public CasesQueryResult GetTotalCasesByOrganization(CCredential credential, string roles, string skills, string locations)
        {
            var roleNames = Split(roles);
            var skillIds = Split(skills);
            var locationIds = Split(locations);
            var count = Stubs.ProcessEngine.Cases().Count(c => c.IsOpen && c.Pending.Any(w =>
            {
                var user = UserDirectory.Find(w.AssigneeId);
                if (user == null)
                {
                    return roleNames.Count == 0 && skillIds.Count == 0 && locationIds.Count == 0;
                }
                return (roleNames.Count == 0 || user.Roles.Any(r => roleNames.Contains(r, StringComparer.OrdinalIgnoreCase)))
                       && (skillIds.Count == 0 || user.Skills.Any(s => skillIds.Contains(s.ToString(CultureInfo.InvariantCulture))))
                       && (locationIds.Count == 0 || user.Locations.Any(l => locationIds.Contains(l.ToString(CultureInfo.InvariantCulture))));
            }));
            return new CasesQueryResult { TotalRecords = count, PaginationInfo = new PaginationInfo(1, Math.Max(count, 1), count) };
        }

        public CasesQueryResult GetCases(CCredential credential, QueryDefinition query, PaginationInfo paginationInfo, bool eventAsTasks, string orderField, int orderType)
        {
            IEnumerable<Stubs.CaseRecord> cases = Stubs.ProcessEngine.Cases();
            var runStatus = Convert.ToString(query.Find(EQueryEngineInternalParam.RunStatus)?.Value ?? query.Find(EQueryEngineInternalParam.ProcessStatus)?.Value);
            if (string.Equals(runStatus, "Running", StringComparison.OrdinalIgnoreCase))
            {
                cases = cases.Where(c => c.IsOpen);
            }
            else if (string.Equals(runStatus, "Closed", StringComparison.OrdinalIgnoreCase) || string.Equals(runStatus, "Completed", StringComparison.OrdinalIgnoreCase))
            {
                cases = cases.Where(c => !c.IsOpen);
            }
            var users = Convert.ToString(query.Find(EQueryEngineInternalParam.Users)?.Value);
            if (!string.IsNullOrEmpty(users) && !string.Equals(users, "ALL", StringComparison.OrdinalIgnoreCase))
            {
                var me = credential?.UserId ?? 0;
                cases = cases.Where(c => c.CreatorId == me || c.WorkItems.Any(w => w.AssigneeId == me));
            }
            foreach (var parameter in query.Parameters)
            {
                if (!Enum.TryParse(parameter.Name, out EQueryEngineInternalParam name))
                {
                    continue;
                }
                var value = Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
                switch (name)
                {
                    case EQueryEngineInternalParam.Radnumber:
                        cases = cases.Where(c => c.RadNumber.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
                        break;
                    case EQueryEngineInternalParam.ClassId:
                    case EQueryEngineInternalParam.ProcessId:
                        var ids = Split(value).Select(v => int.Parse(v, CultureInfo.InvariantCulture)).ToList();
                        cases = cases.Where(c => ids.Contains(c.ProcessId));
                        break;
                    case EQueryEngineInternalParam.AppId:
                        cases = cases.Where(c => Stubs.ProcessEngine.FindProcess(c.ProcessId)?.ApplicationId.ToString(CultureInfo.InvariantCulture) == value);
                        break;
                    case EQueryEngineInternalParam.CategoryId:
                        var inCategory = Stubs.SeedData.Array("applications").OfType<JObject>()
                            .SelectMany(a => (a["categories"] as JArray ?? new JArray()).OfType<JObject>())
                            .Where(cat => Convert.ToString((int)cat["id"], CultureInfo.InvariantCulture) == value)
                            .SelectMany(cat => (cat["processes"] as JArray ?? new JArray()).Select(p => (int)p)).ToList();
                        cases = cases.Where(c => inCategory.Contains(c.ProcessId));
                        break;
                    case EQueryEngineInternalParam.UserFullname:
                        cases = cases.Where(c => (UserDirectory.Find(c.CreatorId)?.FullName ?? string.Empty).IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
                        break;
                    case EQueryEngineInternalParam.UserName:
                        cases = cases.Where(c => string.Equals(UserDirectory.Find(c.CreatorId)?.Login, value, StringComparison.OrdinalIgnoreCase));
                        break;
                    case EQueryEngineInternalParam.CreationDate:
                        var from = ParseDate(parameter.Value);
                        var to = ParseDate(parameter.To);
                        cases = cases.Where(c => (!from.HasValue || c.Created >= from.Value) && (!to.HasValue || c.Created < to.Value.AddDays(1)));
                        break;
                }
            }
            var ordered = string.Equals(orderField, "creationDate", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(orderField)
                ? (orderType == 1 ? cases.OrderByDescending(c => c.Created) : cases.OrderBy(c => c.Created))
                : (orderType == 1 ? cases.OrderByDescending(c => c.Id) : cases.OrderBy(c => c.Id));
            var all = ordered.ToList();
            var paging = paginationInfo ?? new PaginationInfo((int)query.Configuration.Page, query.Configuration.PageSize);
            paging.TotalRecords = all.Count;
            return new CasesQueryResult
            {
                TotalRecords = all.Count,
                PaginationInfo = paging,
                Cases = all.Skip(paging.Skip).Take(paging.PageSize).Select(c => new CaseRow
                {
                    IdCase = c.Id,
                    RadNumber = c.RadNumber,
                    ProcessId = c.ProcessId,
                    Process = Stubs.ProcessEngine.FindProcess(c.ProcessId)?.DisplayName,
                    Status = c.Status,
                    CreationDate = c.Created,
                    Creator = UserDirectory.Find(c.CreatorId)?.FullName,
                    SurrogateKey = c.SurrogateKey,
                    CurrentTasks = c.Pending.Select(w => Stubs.ProcessEngine.FindTask(w.TaskId)?.DisplayName).Where(n => n != null).ToList()
                }).ToList()
            };
        }

        public QueryFormResponse Search(ICredential credential, Guid queryFormGuid, int numberOfRows, int pageNumber, Guid entityGuid, string searchType,
            bool includeAllUsers, string parameters, bool onlyLocalResults, bool compileQueryEngineQueries, bool returnQuerySQL = false)
        {
            var form = QueryForms().FirstOrDefault(q => q.Guid == queryFormGuid);
            var entityId = entityGuid != Guid.Empty ? entityGuid : form?.Entity ?? Guid.Empty;
            var entity = Stubs.EntityData.Definition(entityId.ToString()) ?? throw new KeyNotFoundException($"Entity {entityId} does not exist.");
            var filters = ReadFilters(parameters);
            var rows = Stubs.EntityData.Rows(entityId.ToString()).Where(r => filters.All(f => Matches(r[f.Key], f.Value))).ToList();
            if (string.Equals(searchType, "CASES", StringComparison.OrdinalIgnoreCase))
            {
                var keys = new HashSet<int>(rows.Select(r => (int)r["surrogateKey"]));
                var processIds = Stubs.ProcessEngine.Processes().Where(p => p.EntityGuid == entityId).Select(p => p.Id).ToList();
                var me = credential?.UserId ?? 0;
                var cases = Stubs.ProcessEngine.Cases().Where(c => processIds.Contains(c.ProcessId) && keys.Contains(c.SurrogateKey))
                    .Where(c => includeAllUsers || c.CreatorId == me || c.WorkItems.Any(w => w.AssigneeId == me)).ToList();
                rows = cases.Select(c =>
                {
                    var row = (JObject)rows.First(r => (int)r["surrogateKey"] == c.SurrogateKey).DeepClone();
                    row["idCase"] = c.Id;
                    row["radNumber"] = c.RadNumber;
                    row["status"] = c.Status;
                    return row;
                }).ToList();
            }
            var size = numberOfRows > 0 ? numberOfRows : 10;
            var page = Math.Max(0, pageNumber);
            var columns = rows.SelectMany(r => r.Properties().Select(p => p.Name)).Distinct().ToList();
            return new QueryFormResponse
            {
                QueryFormGuid = queryFormGuid,
                EntityGuid = entityId,
                SearchType = searchType,
                Columns = columns,
                TotalRecords = rows.Count,
                PageNumber = page,
                NumberOfRows = size,
                Rows = rows.Skip(page * size).Take(size).Select(r => r.ToObject<Dictionary<string, object>>()).ToList(),
                QuerySQL = returnQuerySQL
                    ? "SELECT * FROM " + (string)entity["name"] + (filters.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", filters.Select((f, i) => f.Key + " = @p" + i)))
                    : null
            };
        }

        public AbstractBinaryStream SearchToExcel(ICredential credential, Guid queryFormGuid, Guid entityGuid, string searchType, bool includeAllUsers, string parameters)
        {
            var all = Search(credential, queryFormGuid, int.MaxValue, 0, entityGuid, searchType, includeAllUsers, parameters, false, false);
            var lines = new List<string[]> { all.Columns.ToArray() };
            lines.AddRange(all.Rows.Select(r => all.Columns.Select(c => r.TryGetValue(c, out var v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : string.Empty).ToArray()));
            return new AbstractBinaryStream(Stubs.Xlsx.Write("Search", lines));
        }

        private static List<QueryInfo> QueryForms()
        {
            return Stubs.SeedData.Array("queryForms").OfType<JObject>().Select(q =>
            {
                var entity = Stubs.EntityData.Definition((string)q["entity"]);
                return new QueryInfo
                {
                    Guid = Guid.Parse((string)q["guid"]),
                    Name = (string)q["name"],
                    DisplayName = (string)q["displayName"] ?? (string)q["name"],
                    Entity = entity != null ? Guid.Parse((string)entity["guid"]) : Guid.Empty,
                    EntityName = (string)entity?["name"],
                    Parameters = (q["parameters"] as JArray ?? new JArray()).Select(p => (string)p).ToList()
                };
            }).ToList();
        }

        /// <summary>Reads [{"xpath":..,"value":..}] or {"attribute": value} into attribute/value pairs (empty values skipped).</summary>
        private static List<KeyValuePair<string, JToken>> ReadFilters(string parameters)
        {
            var result = new List<KeyValuePair<string, JToken>>();
            if (string.IsNullOrWhiteSpace(parameters))
            {
                return result;
            }
            var token = JToken.Parse(parameters);
            if (token is JArray array)
            {
                foreach (JObject item in array.OfType<JObject>())
                {
                    var xpath = (string)(item["xpath"] ?? item["Xpath"] ?? item["XPath"] ?? item["name"]);
                    var value = item["value"] ?? item["Value"];
                    if (!string.IsNullOrEmpty(xpath) && value != null && value.Type != JTokenType.Null && value.ToString() != string.Empty)
                    {
                        result.Add(new KeyValuePair<string, JToken>(xpath.Split('.').Last(), value));
                    }
                }
            }
            else if (token is JObject obj)
            {
                foreach (var property in obj.Properties().Where(p => p.Value.Type != JTokenType.Null && p.Value.ToString() != string.Empty))
                {
                    result.Add(new KeyValuePair<string, JToken>(property.Name.Split('.').Last(), property.Value));
                }
            }
            return result;
        }

        private static bool Matches(JToken cell, JToken wanted)
        {
            if (cell == null || cell.Type == JTokenType.Null)
            {
                return false;
            }
            if ((cell.Type == JTokenType.Integer || cell.Type == JTokenType.Float) &&
                decimal.TryParse(wanted.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var number))
            {
                return (decimal)cell == number;
            }
            return cell.ToString().IndexOf(wanted.ToString(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static List<string> Split(string list)
        {
            return (list ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        private static DateTime? ParseDate(object value)
        {
            return value != null && DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                ? date
                : (DateTime?)null;
        }
    }
}

namespace PrireNor.Web.Services.Rest.QueryHandler.Facade
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using PrireNor.Defs;
    using PrireNor.Web.Interfaces.Forms.QueryForms;
    using PrireNor.Web.Services.Rest.QueryHandler.Model.ValueObject;

    public partial interface IQueryHandlerFacade
    {
        /// <summary>The query forms of a kind that the user sees (seed "queryForms"; those that name "users" only for them).
        /// A query form over the entity of a process searches cases; the others search entities.</summary>
        List<Node> GetQueriesByType(ICredential credential, QueryFormType type);
    }

    public partial class QueryHandlerFacade
    {
        public List<Node> GetQueriesByType(ICredential credential, QueryFormType type)
        {
            var processEntities = new HashSet<Guid>(Stubs.ProcessEngine.Processes().Select(p => p.EntityGuid));
            return Stubs.SeedData.Array("queryForms").OfType<JObject>()
                .Where(q => credential == null || q["users"] == null || q["users"].Any(u => (int)u == credential.UserId))
                .Select(q =>
                {
                    var entity = Guid.TryParse((string)q["entity"], out var e) ? e : Guid.Empty;
                    return new Node
                    {
                        GuidForm = Guid.Parse((string)q["guid"]),
                        DisplayName = (string)q["displayName"] ?? (string)q["name"],
                        GuidContextEntity = entity,
                        QueryType = processEntities.Contains(entity) ? QueryFormType.Case : QueryFormType.Entity
                    };
                })
                .Where(n => n.QueryType == type)
                .ToList();
        }
    }
}

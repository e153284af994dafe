// Stand-in for the missing product library PrireNor.BL: business-layer helpers (date conversion
// between the server's time zone and a user's).
using System;

namespace PrireNor.BL
{
    public partial class CBLGlobalization
    {
        private readonly TimeZoneInfo _clientZone;

        /// <summary>The user's time zone (a TimeZoneInfo id); unknown or empty means the server's.</summary>
        public CBLGlobalization(string timeZoneName)
        {
            _clientZone = TimeZoneInfo.Local;
            if (!string.IsNullOrEmpty(timeZoneName))
            {
                try
                {
                    _clientZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneName);
                }
                catch (TimeZoneNotFoundException)
                {
                }
                catch (InvalidTimeZoneException)
                {
                }
            }
        }

        public DateTime ServerDateToClientDate(DateTime serverDate)
        {
            var local = DateTime.SpecifyKind(serverDate, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTime(local, TimeZoneInfo.Local, _clientZone);
        }

        public DateTime ClientDateToServerDate(DateTime clientDate)
        {
            var local = DateTime.SpecifyKind(clientDate, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTime(local, _clientZone, TimeZoneInfo.Local);
        }
    }
}

namespace PrireNor.BL
{
    using System.Data;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using Prirenor.BusinessEntities.Processes;

    /// <summary>The project's configuration values (the BIZAGIINFO table, through IPrirenorInfoManager).</summary>
    public partial class CBLConfiguration
    {
        /// <summary>The stored value of the key; null when the table has none.</summary>
        public object GetPrirenorInfoValue(PrireNorInfoKey key)
        {
            using (var provider = Prirenor.DA.CDataServiceFactory.getDatabaseFactory().createDataProvider())
            {
                var table = provider.RunQuery("SELECT infoValue FROM BIZAGIINFO WHERE infoKey = @key", "BIZAGIINFO",
                    new System.Collections.Generic.Dictionary<string, object> { { "key", key.ToString() } }).Tables["BIZAGIINFO"];
                return table.Rows.Count == 0 || table.Rows[0][0] == System.DBNull.Value ? null : table.Rows[0][0];
            }
        }
    }

    /// <summary>The applications and their categories (seed.json "applications"), as DataSets.</summary>
    public partial class CBLApplication
    {
        /// <summary>The application of that id (0: every application): idApplication, appName, appDisplayName.</summary>
        public DataSet GetApplication(int idApplication)
        {
            var table = new DataTable("APPLICATION");
            table.Columns.Add("idApplication", typeof(int));
            table.Columns.Add("appName", typeof(string));
            table.Columns.Add("appDisplayName", typeof(string));
            foreach (var app in Stubs.SeedData.Array("applications").OfType<JObject>())
            {
                var id = (int)app["id"];
                if (idApplication == 0 || idApplication == id)
                {
                    table.Rows.Add(id, (string)app["name"], (string)app["displayName"] ?? (string)app["name"]);
                }
            }
            var set = new DataSet();
            set.Tables.Add(table);
            return set;
        }

        /// <summary>
        /// The categories of the application: idCategory, catName, catDisplayName, idApplication.
        /// With onlyWithProcesses, only the categories that hold a process.
        /// </summary>
        public DataSet GetCategory(int idApplication, bool includeEmptyName, bool onlyWithProcesses)
        {
            var table = new DataTable("CATEGORY");
            table.Columns.Add("idCategory", typeof(int));
            table.Columns.Add("catName", typeof(string));
            table.Columns.Add("catDisplayName", typeof(string));
            table.Columns.Add("idApplication", typeof(int));
            foreach (var app in Stubs.SeedData.Array("applications").OfType<JObject>().Where(a => (int)a["id"] == idApplication))
            {
                foreach (var category in (app["categories"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var name = (string)category["name"];
                    if ((!includeEmptyName && string.IsNullOrEmpty(name)) || (onlyWithProcesses && !((category["processes"] as JArray)?.Count > 0)))
                    {
                        continue;
                    }
                    table.Rows.Add((int)category["id"], name, (string)category["displayName"] ?? name, idApplication);
                }
            }
            var set = new DataSet();
            set.Tables.Add(table);
            return set;
        }
    }
}

namespace PrireNor.BL
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using PrireNor.Defs;
    using PrireNor.Web.Services.Rest.SmartFoldersHandler.Facade;
    using PrireNor.Web.Services.Rest.SmartFoldersHandler.Model.ValueObject;
    using PrireNor.WorkPortal.ValueObject;

    /// <summary>
    /// The work portal's business layer for the pages: the user's cases, the query (smart) folders
    /// and their filters, the case search. A filter is conditions joined by " AND ", each
    /// "ATTRIBUTE OP VALUE" (OP one of = != &gt; &lt; &gt;= &lt;= contains; values joined by "|" mean any of
    /// them); ATTRIBUTE is IDWFCLASS, IDCATEGORY, CREATORLOGINNAME, TASKSTATE, Task, Status, Creator
    /// or an attribute of the process entity's row of the case (or of the case's mapping).
    /// </summary>
    public partial class CBLWorkPortal
    {
        private readonly ICredential _credential;

        public CBLWorkPortal(ICredential credential)
        {
            _credential = credential;
        }

        private int UserId => _credential?.UserId ?? 0;

        /// <summary>The query folder of that id (any user's); KeyNotFoundException when there is none.</summary>
        public IWPFolder GetWPQuery(int idQuery)
        {
            var folder = SmartFoldersHandlerFacade.AllSmartFolders().FirstOrDefault(f => f.Id == idQuery)
                         ?? throw new KeyNotFoundException("The work-portal query " + idQuery + " does not exist.");
            return new WPQueryTO(folder.Id, folder.Name, folder.IdWfClass, folder.Filter) { Months = folder.Months, Days = folder.Days };
        }

        /// <summary>The signed-in user's query folders.</summary>
        public List<WPQueryTO> GetUserWPQueries()
        {
            return SmartFoldersHandlerFacade.AllSmartFolders().Where(f => f.IdUser == UserId)
                .Select(f => new WPQueryTO(f.Id, f.Name, f.IdWfClass, f.Filter)).ToList();
        }

        /// <summary>Saves a query folder of the signed-in user (id below 1: a new one) with the last period of its cases; returns its id.</summary>
        public int SaveWPQuery(int idQuery, string name, int idWfClass, string filter, int months, int days)
        {
            if (idQuery > 0)
            {
                var existing = SmartFoldersHandlerFacade.AllSmartFolders().FirstOrDefault(f => f.Id == idQuery)
                               ?? throw new KeyNotFoundException("The work-portal query " + idQuery + " does not exist.");
                if (existing.IdUser != UserId)
                {
                    throw new UnauthorizedAccessException("Only its owner may change the work-portal query " + idQuery + ".");
                }
            }
            return SmartFoldersHandlerFacade.SaveSmartFolder(new SmartFolderVO { Id = idQuery, IdUser = UserId, Name = name, IdWfClass = idWfClass, Filter = filter ?? "", Months = months, Days = days });
        }

        /// <summary>The cases the user takes part in (creator or assignee), open ones unless all is asked.</summary>
        public List<Stubs.CaseRecord> GetUserCases(bool includeClosed)
        {
            return Stubs.ProcessEngine.Cases().Where(c => Stubs.ProcessEngine.IsParticipant(c, UserId) && (includeClosed || c.IsOpen))
                .OrderBy(c => c.Id).ToList();
        }

        /// <summary>
        /// The cases of the query folder: the user's cases of its process that meet its filter and, when it
        /// has a period, were created in its last Months and Days.
        /// </summary>
        public List<Stubs.CaseRecord> GetFolderCases(WPQueryTO query)
        {
            var since = query.Months > 0 || query.Days > 0 ? DateTime.Now.AddMonths(-query.Months).AddDays(-query.Days) : DateTime.MinValue;
            return GetUserCases(true).Where(c => (query.IdWfClass <= 0 || c.ProcessId == query.IdWfClass) && Matches(c, query.Filter) && c.Created >= since).ToList();
        }

        /// <summary>Every case (of any user) that meets the filter.</summary>
        public List<Stubs.CaseRecord> QueryCases(string filter)
        {
            return Stubs.ProcessEngine.Cases().Where(c => Matches(c, filter)).OrderBy(c => c.Id).ToList();
        }

        /// <summary>The cases whose number, process, task, creator or entity values hold the text (all for an empty text).</summary>
        public List<Stubs.CaseRecord> SearchCases(string text)
        {
            return Stubs.ProcessEngine.Cases().Where(c => string.IsNullOrEmpty(text)
                || Values(c).Values.Any(v => v != null && v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)).OrderBy(c => c.Id).ToList();
        }

        /// <summary>The values a filter can name, for a case.</summary>
        public static Dictionary<string, string> Values(Stubs.CaseRecord record)
        {
            var process = Stubs.ProcessEngine.FindProcess(record.ProcessId);
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var row = process == null ? null : Stubs.EntityData.Rows(process.EntityGuid.ToString())?
                .FirstOrDefault(r => (int?)r["surrogateKey"] == record.SurrogateKey);
            foreach (var property in row?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                values[property.Name] = property.Value is JValue value ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : property.Value.ToString();
            }
            foreach (var pair in record.Mapping)
            {
                values[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
            var pending = record.Pending.Select(w => Stubs.ProcessEngine.FindTask(w.TaskId)).Where(t => t != null).ToList();
            var category = Stubs.SeedData.Array("applications").OfType<JObject>()
                .SelectMany(a => (a["categories"] as JArray ?? new JArray()).OfType<JObject>())
                .FirstOrDefault(k => (k["processes"] as JArray ?? new JArray()).Any(p => (int)p == record.ProcessId));
            values["IDWFCLASS"] = record.ProcessId.ToString(CultureInfo.InvariantCulture);
            values["IDCATEGORY"] = category == null ? "" : ((int)category["id"]).ToString(CultureInfo.InvariantCulture);
            values["CREATORLOGINNAME"] = Stubs.Users.FindById(record.CreatorId)?.Login;
            values["TASKSTATE"] = record.Pending.Any() ? "Pending" : "Completed";
            values["Task"] = string.Join(",", pending.Select(t => t.Name));
            values["Status"] = record.Status;
            values["Creator"] = Stubs.Users.FindById(record.CreatorId)?.FullName;
            values["RadNumber"] = record.RadNumber;
            values["Process"] = process?.DisplayName;
            return values;
        }

        /// <summary>Whether the case meets every condition of the filter (an empty filter: yes).</summary>
        public static bool Matches(Stubs.CaseRecord record, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return true;
            }
            var values = Values(record);
            foreach (var condition in filter.Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = condition.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3)
                {
                    return false;
                }
                string actual;
                values.TryGetValue(parts[0], out actual);
                var candidates = parts[2].Trim().Trim('\'', '"').Split('|');
                if (!candidates.Any(expected => Compare(actual, parts[1], expected.Trim())))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Compare(string actual, string op, string expected)
        {
            if (actual == null)
            {
                return op == "!=";
            }
            decimal a, e;
            var numeric = decimal.TryParse(actual, NumberStyles.Any, CultureInfo.InvariantCulture, out a)
                          && decimal.TryParse(expected, NumberStyles.Any, CultureInfo.InvariantCulture, out e);
            var order = numeric ? a.CompareTo(decimal.Parse(expected, NumberStyles.Any, CultureInfo.InvariantCulture))
                                : string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase);
            var anyOf = actual.Split(',').Any(part => string.Equals(part, expected, StringComparison.OrdinalIgnoreCase));
            switch (op.ToLowerInvariant())
            {
                case "=": return order == 0 || anyOf;
                case "!=": return order != 0 && !anyOf;
                case ">": return order > 0;
                case "<": return order < 0;
                case ">=": return order >= 0;
                case "<=": return order <= 0;
                case "contains": return actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                default: return false;
            }
        }
    }
}

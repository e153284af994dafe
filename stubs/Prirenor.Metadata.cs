// Stand-in for the missing product library Prirenor.Metadata: shared metadata definitions (the
// depth of a metadata load, the authorization pages that actions are marked with).
namespace Prirenor.Metadata
{
    /// <summary>How much of a metadata object a read loads; the in-memory stand-in always loads all.</summary>
    public enum LoadType
    {
        Light,
        DataAccess,
        FieldsAndRelationships,
        Full,
        FullLoad,
        FullDefinition,
        DescendantsAndSelf
    }

    /// <summary>The administration and portal pages that authorization is granted on.</summary>
    public enum AuthorizationPages
    {
        Admin,
        AdminConsole,
        Administration,
        Administration_users,
        AdministratorWorkingTimeCalendars,
        AlarmsRoleAndRoleEntityManagement,
        Analysis_Design,
        ArtifactExplorer,
        AsyncronousExecution,
        AuthenticationLog,
        BODYCONFIGURATION,
        BackOfficeApplicationManegement,
        BackOfficeApplicationProcess,
        BusinessProcessDefaultUser,
        BusinessProcessParticipant,
        BusinessRulesDesigner,
        CaseList,
        CaseManagerCasesActions,
        CasesPlanning,
        CasesQueries,
        Cases_Initiate_Cases,
        CompleteProcess,
        CompleteProcessSimple,
        ControlsDesigner,
        Diagnostics,
        Dimensions,
        Entities,
        GraphicAnalysisDesigner,
        InformationBasedProcess,
        IntegrationWebToolAdminPage,
        InterfaceTranslation,
        LiveProcessUsers,
        LiveProcesses,
        MaintenanceRolePage,
        ManageOAuth2,
        MyCases,
        MyCasesLately,
        MyPendingsGrid,
        MySearches,
        NewUser,
        NoPageSpecified,
        Oem_BpmAdminQueries,
        Oem_BpmAnalysisQueries,
        Oem_BpmAnalytics,
        Oem_BpmCaseDetails,
        Oem_BpmMonitoring,
        Oem_BpmMyCaseList,
        Oem_BpmMyReports,
        Oem_BpmProcessViewer,
        Oem_ViewCorporateKnowledge,
        OrgModelPage,
        ParameterTranslation,
        PlanDesigner,
        Processes,
        ProcessesManager,
        QueryPermissions,
        ResourcesPositions,
        ResourcesProfiles,
        ResourcesUsers,
        ResourcesUsersAuthentication,
        Rest_Form_BackEnd,
        Rest_Form_BackEndAndWorkportal,
        Rest_Form_EditReassignCases,
        SearchCases,
        SettingsMobile,
        Stuff,
        Undefined,
        UserAdministration,
        UserGroupPageForm,
        Users,
        ViewCasesPortal,
        ViewSearch,
        ViewStakeholder,
        WorkPortalAdvancedSetting,
        smartInboxProfileManage,
        smartInboxProfileView,
    }
}

namespace Prirenor.Metadata
{
    /// <summary>The data catalog of per-user settings.</summary>
    public partial class DataCatalog
    {
        /// <summary>The per-user settings a client may store (route names of api/Users/data/{SettingName}).</summary>
        public enum EDataCatalogSetting
        {
            WorkportalSettings,
            WindowPreferences,
            InboxSettings,
            QueriesSettings,
            DashboardSettings
        }
    }
}

namespace Prirenor.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Prirenor.Metadata.BusinessRules;

    /// <summary>A metadata object as the catalog names it.</summary>
    public partial class MetadataObjectAdapter
    {
        public Guid Id { get; set; }

        public string CatalogName { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }
    }

    /// <summary>The family (library) a rule belongs to.</summary>
    public partial class RuleFamily : MetadataObjectAdapter
    {
    }

    /// <summary>A rule parameter: its name, description and data type.</summary>
    public partial class Param
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public RuleDataType Type { get; set; }
    }

    /// <summary>A business rule of the rule library (seed data key "libraryRules").</summary>
    public partial class Rule : MetadataObjectAdapter
    {
        public RuleType RuleType { get; set; } = RuleType.Library;

        public RuleFamily Family { get; set; }

        public List<Param> Params { get; set; } = new List<Param>();

        public RuleDataType ReturnType { get; set; }

        /// <summary>What the stand-in rule engine computes: sum, concat or json.</summary>
        public string Operation { get; set; }

        internal static void SeedMetadataStore()
        {
            foreach (var seed in Stubs.SeedData.Array("libraryRules"))
            {
                var rule = new Rule
                {
                    Id = Guid.Parse((string)seed["guid"]),
                    CatalogName = (string)seed["name"],
                    DisplayName = (string)seed["displayName"],
                    Description = (string)seed["description"],
                    Family = new RuleFamily { Id = Stubs.ProcessEngineGuid.For("ruleFamily", (string)seed["family"]), CatalogName = (string)seed["family"], DisplayName = (string)seed["family"] },
                    ReturnType = ParseType((string)seed["returnType"]),
                    Operation = (string)seed["operation"],
                    Params = (seed["params"] ?? new Newtonsoft.Json.Linq.JArray()).Select(p => new Param
                    {
                        Name = (string)p["name"],
                        Description = (string)p["description"] ?? string.Empty,
                        Type = ParseType((string)p["type"])
                    }).ToList()
                };
                Stubs.MetadataStore.Put(rule, rule.Id);
            }
        }

        private static RuleDataType ParseType(string text)
        {
            return Enum.TryParse(text ?? "String", true, out RuleDataType type) ? type : RuleDataType.String;
        }
    }
}

namespace Stubs
{
    /// <summary>Stable guids for seed objects named by text.</summary>
    public static partial class ProcessEngineGuid
    {
        public static System.Guid For(string kind, string name)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return new System.Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(kind + ":" + name)));
            }
        }
    }
}

// Stand-in for the missing product library PrireNor.Metadata (capital N): the definitions of the
// users' saved queries (favorite searches). It stays in this file because the build's file globbing
// takes PrireNor.Metadata.cs and Prirenor.Metadata.cs for one file.
namespace PrireNor.Metadata
{
    using System;
    using System.Collections.Generic;

    /// <summary>A saved query: its owner, name, process and the field values it filters on.</summary>
    public partial class CQueryDefinition
    {
        public int Id { get; set; }
        public int IdUser { get; set; }
        public string Name { get; set; }
        public int IdWfClass { get; set; }
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
        public List<int> SharedWithUsers { get; set; } = new List<int>();
        public DateTime Created { get; set; } = DateTime.Now;
    }
}

namespace PrireNor.Metadata
{
    using System.Collections.Generic;
    using System.Linq;

    public partial class CQueryDefinition
    {
        private static readonly List<CQueryDefinition> _saved = new List<CQueryDefinition>();

        /// <summary>Keeps the query (a new id when its id is below 1; else it replaces the query of its id).</summary>
        public static CQueryDefinition Save(CQueryDefinition query)
        {
            lock (_saved)
            {
                if (query.Id < 1)
                {
                    query.Id = _saved.Count == 0 ? 1 : _saved.Max(q => q.Id) + 1;
                }
                _saved.RemoveAll(q => q.Id == query.Id);
                _saved.Add(query);
                return query;
            }
        }

        /// <summary>The queries the user saved or that were shared with the user.</summary>
        public static List<CQueryDefinition> ForUser(int idUser)
        {
            lock (_saved)
            {
                return _saved.Where(q => q.IdUser == idUser || q.SharedWithUsers.Contains(idUser)).OrderBy(q => q.Name).ToList();
            }
        }

        public static CQueryDefinition Find(int id)
        {
            lock (_saved)
            {
                return _saved.FirstOrDefault(q => q.Id == id);
            }
        }

        /// <summary>The filter of the query's parameters (name = value conditions, and its process).</summary>
        public string ToFilter()
        {
            var conditions = Parameters.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + " = " + p.Value).ToList();
            if (IdWfClass > 0)
            {
                conditions.Insert(0, "IDWFCLASS = " + IdWfClass);
            }
            return string.Join(" AND ", conditions);
        }
    }
}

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

// Stand-ins for the modules of the missing product libraries that src/Rest/RestApplicationBuilder.cs
// lists. Each module binds the stand-ins of its part: every class marked [DefaultInterfaceImplementation]
// in its namespace and the namespaces below it.
using System.Reflection;
using Prirenor.Injection.Registration;

namespace Stubs
{
    public abstract class NamespaceModule : IModule
    {
        private readonly string[] _namespaces;

        protected NamespaceModule(params string[] namespaces)
        {
            _namespaces = namespaces;
        }

        public virtual void Configure(IBinder binder)
        {
            binder.RegisterDefaultInterfaceImplementations(typeof(NamespaceModule).Assembly, _namespaces);
        }
    }
}

namespace PrireNor.Web.Modules
{
    public partial class DummyModule : Stubs.NamespaceModule { public DummyModule() : base("PrireNor.Web.Modules") { } }
}

namespace Prirenor.MD.Services
{
    public partial class MetadataServicesModule : Stubs.NamespaceModule { public MetadataServicesModule() : base("Prirenor.MD.Services") { } }
}

namespace Prirenor.MD.BusinessLogic
{
    public partial class MetadataBusinessLogicModule : Stubs.NamespaceModule { public MetadataBusinessLogicModule() : base("Prirenor.MD.BusinessLogic") { } }
}

namespace Prirenor.MD.Upgrade
{
    public partial class MetadataUpgradeModuleForBPM : Stubs.NamespaceModule { public MetadataUpgradeModuleForBPM() : base("Prirenor.MD.Upgrade") { } }
}

namespace PrireNor.Authorization
{
    public partial class WebAppAuthorizationManagerModule : Stubs.NamespaceModule { public WebAppAuthorizationManagerModule() : base("PrireNor.Authorization") { } }
}

namespace Prirenor.Web.RestServices.Framework
{
    public partial class RestServicesFrameworkModule : Stubs.NamespaceModule { public RestServicesFrameworkModule() : base("Prirenor.Web.RestServices.Framework", "PrireNor.Web.Interfaces") { } }
}

namespace PrireNor.BL
{
    public partial class PrireNorBLModule : Stubs.NamespaceModule { public PrireNorBLModule() : base("PrireNor.BL") { } }
}

namespace PrireNor.EntityManager
{
    public partial class EntityManagerServicesModule : Stubs.NamespaceModule { public EntityManagerServicesModule() : base("PrireNor.EntityManager") { } }
}

namespace PrireNor.WFES.Query
{
    public partial class QueryEngineModule : Stubs.NamespaceModule { public QueryEngineModule() : base("PrireNor.WFES.Query") { } }
}

namespace PrireNor.DocumentTemplates
{
    public partial class DocumentTemplatesModule : Stubs.NamespaceModule { public DocumentTemplatesModule() : base("PrireNor.DocumentTemplates") { } }
}

namespace PrireNor.Interop
{
    public partial class ProxyGeneratorModule : Stubs.NamespaceModule { public ProxyGeneratorModule() : base("PrireNor.Interop", "Vision.Web") { } }
    public partial class InteropModule : Stubs.NamespaceModule { public InteropModule() : base("PrireNor.Interop") { } }
}

namespace PrireNor.Interop.ServiceInvokator
{
    public partial class ServiceInvokatorModule : Stubs.NamespaceModule { public ServiceInvokatorModule() : base("PrireNor.Interop.ServiceInvokator") { } }
    public partial class IntegrationServiceInvokatorModule : Stubs.NamespaceModule { public IntegrationServiceInvokatorModule() : base("PrireNor.Interop.ServiceInvokator") { } }
}

namespace PrireNor.MappingComponent
{
    public partial class MappingControllerModule : Stubs.NamespaceModule { public MappingControllerModule() : base("PrireNor.MappingComponent") { } }
}

namespace PrireNor.ContentManager
{
    public partial class ContentManagerModule : Stubs.NamespaceModule { public ContentManagerModule() : base("PrireNor.ContentManager") { } }
}

namespace PrireNor.Render.JQuery
{
    public partial class RenderJqueryModule : Stubs.NamespaceModule { public RenderJqueryModule() : base("PrireNor.Render.JQuery") { } }
}

namespace PrireNor.UI.Analysis
{
    public partial class AnalysisModule : Stubs.NamespaceModule { public AnalysisModule() : base("PrireNor.UI.Analysis", "PrireNor.Analysis") { } }
}

namespace PrireNor.Resources
{
    public partial class PrireNorResourcesModule : Stubs.NamespaceModule { public PrireNorResourcesModule() : base("PrireNor.Resources", "Prirenor.Interfaces.Multilanguage") { } }
}

namespace Prirenor.Licensing
{
    public partial class LicensingModule : Stubs.NamespaceModule { public LicensingModule() : base("Prirenor.Licensing") { } }
}

namespace PrireNor.Commons
{
    public partial class CommonUtilitesModule : Stubs.NamespaceModule { public CommonUtilitesModule() : base("PrireNor.Commons") { } }
}

namespace PrireNor.Rules
{
    public partial class RulesModule : Stubs.NamespaceModule { public RulesModule() : base("PrireNor.Rules") { } }
}

namespace PrireNor.Rules.DynamicTracer
{
    public partial class RulesDynamicTracerModule : Stubs.NamespaceModule { public RulesDynamicTracerModule() : base("PrireNor.Rules.DynamicTracer") { } }
}

namespace PrireNor.UI
{
    public partial class UiModule : Stubs.NamespaceModule { public UiModule() : base("PrireNor.UI") { } }
}

namespace Prirenor.Catalog.Client
{
    public partial class PrirenorCatalogClientModule : Stubs.NamespaceModule { public PrirenorCatalogClientModule() : base("Prirenor.Catalog.Client") { } }
}

namespace Prirenor.Catalog.Server
{
    public partial class PrirenorCatalogServerModule : Stubs.NamespaceModule { public PrirenorCatalogServerModule() : base("Prirenor.Catalog.Server") { } }
}

namespace Prirenor.DataStore
{
    public partial class DatastoreModule : Stubs.NamespaceModule { public DatastoreModule() : base("Prirenor.DataStore") { } }
}

namespace Prirenor.Scheduler.Framework
{
    public partial class SchedulerFrameworkModule : Stubs.NamespaceModule { public SchedulerFrameworkModule() : base("Prirenor.Scheduler.Framework", "Prirenor.Interfaces.Jobs", "Prirenor.Interfaces.Scheduler") { } }
}

namespace PrireNor.WFES
{
    public partial class ProcessEngineModule : Stubs.NamespaceModule { public ProcessEngineModule() : base("PrireNor.WFES") { } }
}

namespace PrireNor.WFES.LiveProcess
{
    public partial class LiveProcessModule : Stubs.NamespaceModule { public LiveProcessModule() : base("PrireNor.WFES.LiveProcess") { } }
}

namespace Prirenor.Metadata
{
    public partial class PrirenorMetadataModule : Stubs.NamespaceModule { public PrirenorMetadataModule() : base("Prirenor.Metadata") { } }
}

namespace Prirenor.MD.PersistenceServices
{
    using Prirenor.Injection.Registration;

    public partial class PersistenceServiceModule : Stubs.NamespaceModule
    {
        private readonly Prirenor.DA.CConfiguration _configuration;

        public PersistenceServiceModule(Prirenor.DA.CConfiguration configuration)
            : base("Prirenor.MD.PersistenceServices", "Prirenor.DA")
        {
            _configuration = configuration;
        }

        public override void Configure(IBinder binder)
        {
            base.Configure(binder);
            binder.RegisterInstance(_configuration);
        }
    }
}

namespace Prirenor.Persistence
{
    public partial class VisionPersistenceModule : Stubs.NamespaceModule { public VisionPersistenceModule() : base("Prirenor.Persistence") { } }
}

namespace PrireNor.Authentication
{
    public partial class AuthenticationModule : Stubs.NamespaceModule { public AuthenticationModule() : base("PrireNor.Authentication") { } }
}

namespace PrireNor.OAuth2.Module
{
    public partial class OAuth2Module : Stubs.NamespaceModule { public OAuth2Module() : base("PrireNor.OAuth2") { } }
}

namespace Prirenor.BusinessRules
{
    public partial class BusinessRulesModule : Stubs.NamespaceModule { public BusinessRulesModule() : base("Prirenor.BusinessRules") { } }
}

namespace Prirenor.DataServices
{
    public partial class DataServicesModule : Stubs.NamespaceModule { public DataServicesModule() : base("Prirenor.DataServices") { } }
}

namespace PrireNor.Saml2.Module
{
    public partial class Saml2Module : Stubs.NamespaceModule { public Saml2Module() : base("PrireNor.Saml2") { } }
}

namespace PrireNor.Log
{
    public partial class LoggerModule : Stubs.NamespaceModule { public LoggerModule() : base("PrireNor.Log", "Prirenor.Interfaces.AuthLog") { } }
}

namespace Prirenor.CaseResources
{
    public partial class CaseResourcesModule : Stubs.NamespaceModule { public CaseResourcesModule() : base("Prirenor.CaseResources") { } }
}

namespace Vision.Util.String
{
    public partial class UtilStringServicesModule : Stubs.NamespaceModule { public UtilStringServicesModule() : base("Vision.Util.String") { } }
}

namespace PrireNor.Configuration
{
    public partial class ConfigurationModule : Stubs.NamespaceModule { public ConfigurationModule() : base("PrireNor.Configuration") { } }
}

namespace Prirenor.Organization
{
    public partial class OrganizationModule : Stubs.NamespaceModule { public OrganizationModule() : base("Prirenor.Organization", "PrireNor.Organization") { } }
}

namespace Prirenor.LDAP
{
    public partial class LdapModule : Stubs.NamespaceModule { public LdapModule() : base("Prirenor.LDAP") { } }
}

namespace PrireNor.Cache
{
    public partial class CacheModule : Stubs.NamespaceModule { public CacheModule() : base("PrireNor.Cache") { } }
}

namespace PrireNor.PALII
{
    public partial class PALIIServicesModule : Stubs.NamespaceModule { public PALIIServicesModule() : base("PrireNor.PALII", "PrireNor.PAL") { } }
}

namespace PrireNor.Web.Services
{
    public partial class ServiceHostModule : Stubs.NamespaceModule { public ServiceHostModule() : base("PrireNor.Web.Services") { } }
}

namespace Prirenor.MD.CatalogServices
{
    public partial class CatalogServicesModule : Stubs.NamespaceModule { public CatalogServicesModule() : base("Prirenor.MD.CatalogServices") { } }
}

namespace Prirenor.Trace
{
    public partial class VisionTraceModule : Stubs.NamespaceModule { public VisionTraceModule() : base("Prirenor.Trace") { } }
}

namespace PrireNor.ComponentLibrary
{
    public partial class ComponentLibraryModule : Stubs.NamespaceModule { public ComponentLibraryModule() : base("PrireNor.ComponentLibrary") { } }
}

namespace PrireNor.Render.Old
{
    public partial class RenderOldModule : Stubs.NamespaceModule { public RenderOldModule() : base("PrireNor.Render.Old") { } }
}

namespace PrireNor.Scheduler
{
    public partial class PrirenorSchedulerModule : Stubs.NamespaceModule { public PrirenorSchedulerModule() : base("PrireNor.Scheduler", "PrireNor.Interfaces.Scheduler") { } }
}

namespace Prirenor.Metadata.Adapter.Migrator
{
    public partial class MigratorModule : Stubs.NamespaceModule { public MigratorModule() : base("Prirenor.Metadata.Adapter.Migrator") { } }
}

namespace Prirenor.Catalog.XPath
{
    public partial class GlobalXPathParserModule : Stubs.NamespaceModule { public GlobalXPathParserModule() : base("Prirenor.Catalog.XPath") { } }
}

namespace Prirenor.MD.DescriptorServices
{
    public partial class DescriptorServicesModule : Stubs.NamespaceModule { public DescriptorServicesModule() : base("Prirenor.MD.DescriptorServices") { } }
}

namespace Prirenor.Catalog
{
    public partial class PrirenorCatalogModule : Stubs.NamespaceModule { public PrirenorCatalogModule() : base("Prirenor.Catalog") { } }
}

namespace Prirenor.MD.Schemas
{
    public partial class SchemasModule : Stubs.NamespaceModule { public SchemasModule() : base("Prirenor.MD.Schemas") { } }
}

namespace Prirenor.Settings
{
    public partial class VisionSettingsModule : Stubs.NamespaceModule { public VisionSettingsModule() : base("Prirenor.Settings") { } }
}

namespace Prirenor.BlobStorage
{
    public partial class BlobStorageModule : Stubs.NamespaceModule { public BlobStorageModule() : base("Prirenor.BlobStorage") { } }
}

namespace Prirenor.Trace.Audit.Logs
{

    public partial class AuditLogModule : Stubs.NamespaceModule
    {
        public enum ClientType
        {
            Client,
            Server
        }

        public AuditLogModule(ClientType clientType)
            : base("Prirenor.Trace.Audit.Logs")
        {
            Client = clientType;
        }

        public ClientType Client { get; }
    }
}

namespace Prirenor.WarmUp
{
    public partial class WarmUpModule : Stubs.NamespaceModule { public WarmUpModule() : base("Prirenor.WarmUp") { } }
}

namespace PrireNor.Defs
{
    public partial class DefsModule : Stubs.NamespaceModule { public DefsModule() : base("PrireNor.Defs") { } }
}

namespace PrireNor.Util
{
    public partial class UtilModule : Stubs.NamespaceModule { public UtilModule() : base("PrireNor.Util", "PrireNor.FileValidator") { } }
}

namespace Prirenor.UtilCommon
{
    public partial class UtilCommonModule : Stubs.NamespaceModule { public UtilCommonModule() : base("Prirenor.UtilCommon") { } }
}

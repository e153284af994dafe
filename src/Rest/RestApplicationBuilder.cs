/*
 * Assembles the injection modules that configure the REST application. GetApplicationModules
 * creates a fresh instance of each module on every call and returns them as a list. The
 * configuration object passed to the constructor is stored and reaches only
 * PersistenceServiceModule. Every other module is created without arguments except AuditLogModule,
 * which is told it runs as the server client type. RestModule and SchedulerAgentServiceModule from
 * this namespace sit in the same list as the modules of the other libraries.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PrireNor.Authentication;
using PrireNor.Authorization;
using PrireNor.BL;
using PrireNor.Cache;
using PrireNor.Commons;
using PrireNor.ComponentLibrary;
using PrireNor.DocumentTemplates;
using PrireNor.Configuration;
using PrireNor.ContentManager;
using Prirenor.DA;
using PrireNor.Defs;
using PrireNor.EntityManager;
using PrireNor.Interop;
using PrireNor.Interop.ServiceInvokator;
using PrireNor.Log;
using PrireNor.MappingComponent;
using PrireNor.OAuth2.Module;
using PrireNor.Rules;
using PrireNor.Rules.DynamicTracer;
using PrireNor.PALII;
using PrireNor.Render.JQuery;
using PrireNor.Render.Old;
using PrireNor.Resources;
using PrireNor.Saml2.Module;
using PrireNor.Scheduler;
using PrireNor.UI;
using PrireNor.UI.Analysis;
using PrireNor.Web.Modules;
using PrireNor.Analysis.ClientFacade;
using Prirenor.BlobStorage;
using Prirenor.BusinessRules;
using Prirenor.CaseResources;
using Prirenor.Catalog;
using Prirenor.Catalog.Client;
using Prirenor.Catalog.Server;
using Prirenor.Catalog.XPath;
using Prirenor.DataServices;
using Prirenor.DataStore;
using Prirenor.Injection.Applications;
using Prirenor.Injection.Registration;
using Prirenor.LDAP;
using Prirenor.Licensing;
using Prirenor.MD.BusinessLogic;
using Prirenor.MD.CatalogServices;
using Prirenor.MD.DescriptorServices;
using Prirenor.MD.PersistenceServices;
using Prirenor.MD.Schemas;
using Prirenor.MD.Services;
using Prirenor.MD.Upgrade;
using Prirenor.Metadata;
using Prirenor.Metadata.Adapter.Migrator;
using Prirenor.Organization;
using Prirenor.Persistence;
using Prirenor.Scheduler.Framework;
using Prirenor.Settings;
using Prirenor.Trace;
using Prirenor.Trace.Audit.Logs;
using Prirenor.UtilCommon;
using Prirenor.WarmUp;
using Vision.Web;
using Vision.Util.String;
using Prirenor.Web.RestServices.Framework;
using PrireNor.WFES;
using PrireNor.WFES.LiveProcess;
using PrireNor.Util;
using PrireNor.WFES.Query;
using PrireNor.Web.Services;

namespace PrivaTo.Rest
{
	[ExcludeFromCodeCoverage]
	public class RestApplicationBuilder : IApplicationBuilder<RestApplication>
	{
		/// <summary>
		/// Configuration passed only to PersistenceServiceModule. It is stored unchanged and is not
		/// checked for null here.
		/// </summary>
		private CConfiguration _db;

		public RestApplicationBuilder(CConfiguration db)
		{
			_db = db;
		}

		public List<IModule> GetApplicationModules()
		{
			// Each call builds new module objects, so two calls return two separate sets. To add a
			// library to the REST application, add its module here. RestModule is the entry that
			// registers this namespace's attributed defaults, such as DependencyResolver and
			// RestSerializersFactoryMapping.
			var modules = new IModule[]
						   {
							   new DummyModule(),
							   new MetadataServicesModule(),
							   new MetadataBusinessLogicModule(),
							   new MetadataUpgradeModuleForBPM(),
							   new WebAppAuthorizationManagerModule(),
							   new RestServicesFrameworkModule(),
							   new PrireNorBLModule(), 
							   new EntityManagerServicesModule(),
							   new QueryEngineModule(),
							   new DocumentTemplatesModule(),
							   new ProxyGeneratorModule(),
							   new ServiceInvokatorModule(),
							   new IntegrationServiceInvokatorModule(),
							   new MappingControllerModule(),
							   new ContentManagerModule(),
                               new RenderJqueryModule(), 
                               new AnalysisModule(),
							   new PrireNorResourcesModule(),
							   new LicensingModule(),
							   new CommonUtilitesModule(),
							   new PrireNor.Interop.InteropModule(),
							   new RulesModule(),
							   new RulesDynamicTracerModule(),
							   new UiModule(),
							   new PrirenorCatalogClientModule(),
							   new PrirenorCatalogServerModule(),
							   new DatastoreModule(),
							   new SchedulerFrameworkModule(), 
							   new ProcessEngineModule(),
							   new LiveProcessModule(),
							   new PrirenorMetadataModule(),
							   new PersistenceServiceModule(_db),
							   new VisionPersistenceModule(),
							   new AuthenticationModule(),
							   new OAuth2Module(),
							   new BusinessRulesModule(),
							   new DataServicesModule(),
							   new Saml2Module(),
							   new LoggerModule(),
							   new CaseResourcesModule(),
							   new UtilStringServicesModule(),
							   new ConfigurationModule(),
							   new OrganizationModule(),
							   new LdapModule(),
							   new CacheModule(),
							   new PALIIServicesModule(),
							   new ServiceHostModule(),
							   new RestModule(),
							   new CatalogServicesModule(),
							   new VisionTraceModule(),
							   new ComponentLibraryModule(),
							   new PrireNor.Render.Old.RenderOldModule(),
							   new PrirenorSchedulerModule(),
							   new MigratorModule(),
							   new GlobalXPathParserModule(),
							   new DescriptorServicesModule(),
							   new PrirenorCatalogModule(),
							   new SchemasModule(),
							   new VisionSettingsModule(),
							   new SchedulerAgentServiceModule(),
							   new BlobStorageModule(),
							   new AuditLogModule(AuditLogModule.ClientType.Server),
							   new WarmUpModule(),
							   new DefsModule(),
							   new UtilModule(),
							   new UtilCommonModule()
						   };
			
			// Copies the array into a new List, so a caller can add or remove modules from the
			// result, which a fixed-size array would not allow.
			return new List<IModule>(modules);
		}
	}
}

/*
 * Lists, as type bindings, the controllers that Web API can obtain through the dependency
 * resolver. Each binding is made with Bind.To for one controller type.
 * RestSerializersFactoryMapping reads this list each time its Types property is read and builds a
 * dictionary keyed on each binding's Type. DependencyResolver then looks up requested controller
 * types through that factory. A controller type that is missing from this list is not found, so
 * the resolver answers null for it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PrivaTo.Rest.Controllers;
using static Prirenor.Injection.Factories.Bind;
using PrivaTo.Rest.Controllers.Action;
using PrivaTo.Rest.Controllers.Alarms;
using PrivaTo.Rest.Controllers.Application;
using PrivaTo.Rest.Controllers.AdhocProcesses;
using PrivaTo.Rest.Controllers.Authentication;
using PrivaTo.Rest.Controllers.Authorization;
using PrivaTo.Rest.Controllers.BusinessPolicy;
using PrivaTo.Rest.Controllers.Cache;
using PrivaTo.Rest.Controllers.CaseResources;
using PrivaTo.Rest.Controllers.Cases;
using PrivaTo.Rest.Controllers.CaseSecurity;
using PrivaTo.Rest.Controllers.CatalogQL;
using PrivaTo.Rest.Controllers.CatalogViewer;
using PrivaTo.Rest.Controllers.DataMart;
using PrivaTo.Rest.Controllers.Deployment;
using PrivaTo.Rest.Controllers.Diagnostics;
using PrivaTo.Rest.Controllers.Dimensions;
using PrivaTo.Rest.Controllers.DRT;
using PrivaTo.Rest.Controllers.EmailIntegration;
using PrivaTo.Rest.Controllers.Entity;
using PrivaTo.Rest.Controllers.Environments;
using PrivaTo.Rest.Controllers.FormModeler;
using PrivaTo.Rest.Controllers.FormModeler.RenderDefinitions;
using PrivaTo.Rest.Controllers.Favorites;
using PrivaTo.Rest.Controllers.HealthCheck;
using PrivaTo.Rest.Controllers.Home;
using PrivaTo.Rest.Controllers.Inbox;
using PrivaTo.Rest.Controllers.Licenses;
using PrivaTo.Rest.Controllers.Loader;
using PrivaTo.Rest.Controllers.MaintenanceWindow;
using PrivaTo.Rest.Controllers.Multilanguage;
using PrivaTo.Rest.Controllers.OAuth2;
using PrivaTo.Rest.Controllers.PushNotifications;
using PrivaTo.Rest.Controllers.Plans;
using PrivaTo.Rest.Controllers.Processes;
using PrivaTo.Rest.Controllers.Profile;
using PrivaTo.Rest.Controllers.Project;
using PrivaTo.Rest.Controllers.Query;
using PrivaTo.Rest.Controllers.Queryform;
using PrivaTo.Rest.Controllers.Reports;
using PrivaTo.Rest.Controllers.Replication;
using PrivaTo.Rest.Controllers.Rules;
using PrivaTo.Rest.Controllers.RPA;
using PrivaTo.Rest.Controllers.Scheduler;
using PrivaTo.Rest.Controllers.SCIM;
using PrivaTo.Rest.Controllers.SmartFolder;
using PrivaTo.Rest.Controllers.SmartInbox;
using PrivaTo.Rest.Controllers.Templates;
using PrivaTo.Rest.Controllers.Themes;
using PrivaTo.Rest.Controllers.Trace;
using PrivaTo.Rest.Controllers.User;
using PrivaTo.Rest.Controllers.UserFields;
using PrivaTo.Rest.Controllers.UserDelegate;
using PrivaTo.Rest.Controllers.UserFilter;
using PrivaTo.Rest.Controllers.Vocabulary;
using PrivaTo.Rest.Controllers.WorkingTimeSchema;
using PrivaTo.Rest.Controllers.Util;
using PrivaTo.Rest.Controllers.WSFederation;
using PrivaTo.Rest.oData;
using System.Web.Http;

namespace PrivaTo.Rest
{
	/// <summary>
	/// The class is static and holds nothing but its one field, so the list is built once, when the
	/// class is first used, and every factory instance that reads it sees the same list.
	/// </summary>
	[ExcludeFromCodeCoverage]
	internal static class ModelerServiceControllersFactoryTypes
	{
		/// <summary>
		/// Entry order has no effect on lookup, because the factory indexes the entries by type.
		/// Each controller type must appear at most once: the factory adds entries with
		/// Dictionary.Add, which throws ArgumentException on a repeated key, so a duplicate makes
		/// every read of the factory's Types throw. The field reference is readonly but the list
		/// itself is not, so code that changes the list changes what later reads of Types return.
		/// To expose a new controller, add a To&lt;T&gt;() entry here together with its using
		/// directive.
		/// </summary>
		internal static readonly List<TypeBinding<ApiController>> SerializerTypes = new List<TypeBinding<ApiController>>
		{
			To<CatalogController>(),
			To<PlansController>(),
			To<CollectionNewController>(),
			To<EntityController>(),
			To<ShortcutsNewController>(),
			To<ActionController>(),
			To<DiagnosticsController>(),
			To<SearchController>(),
			To<ActionNewController>(),
			To<TemplatesController>(),
			To<CasesController>(),
			To<ProcessesController>(),
			To<RulesController>(),
			To<EntityNewController>(),
			To<CaseResourcesController>(),
			To<ThemeController>(),
			To<UsersController>(), 
			To<AuthenticationController>(),
			To<WorkingTimeSchemaController>(),
			To<HolidaysController>(),
			To<ProjectController>(),
			To<LiveProcessesController>(),
			To<SitesController>(),
			To<OAuth2ServerController>(),
			To<OAuth2ClientController>(),
			To<Saml2Controller>(),
			To<FormModelerController>(),
			To<LoaderController>(),
			To<SCIMv2Controller>(),
            To<AuthenticationRestController>(),
            To<ActionRestController>(),
            To<AuthorizationRestController>(),
			To<ApplicationController>(),
			To<AlarmController>(),
			To<BusinessPolicyController>(),
			To<CatalogQlController>(),
			To<DataMartController>(),
			To<DimensionsController>(),
			To<DiagnosticsRestController>(),
			To<EntityRestController>(),
			To<FavoritesController>(),
			To<InboxController>(),
			To<LicensesController>(),
			To<CaseSecurityController>(),
			To<MultilanguageController>(),
			To<ReportsController>(),
			To<SmartFolderController>(),
			To<SystemUtilitiesController>(),
			To<ThemeRestController>(),
			To<UserFieldController>(),
			To<UserRestController>(),
			To<VocabularyRestController>(),
			To<UserFilterRestController>(),
			To<UserDelegatesRestController>(),
			To<UtilController>(),
			To<ProfileController>(),
			To<ProcessesRestController>(),
			To<CasesRestController>(),
			To<QueryController>(),
			To<HomeController>(),
			To<QueryFormController>(),
			To<ODataMetadataController>(),
			To<ODataDataController>(),
			To<WorkportalController>(),
			To<TraceController>(),
			To<ODataImagesController>(),
			To<SchedulerMcClientController>(),
			To<CacheController>(),
			To<EnvironmentController>(),
			To<EmailIntegrationTesterController>(),
			To<SchedulerController>(),
            To<RenderDefinitionsController>(),
            To<AuthorizationController>(),
			To<ReplicationController>(),
			To<MaintenanceWindowController>(),
			To<PushNotificationsController>(),
			To<ODataQueryController>(),
			To<RPAController>(),
			To<WSFedController>(),
			To<DRTController>(),
			To<ODataRulesController>(),
			To<SmartInboxController>(),
			To<HealthCheckController>(),
			To<ErrorLogController>(),
			To<CatalogViewerController>(),
			To<PostDeploymentController>()
		};
	}
}

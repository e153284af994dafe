/*
 * Application lifecycle for the web app. A static constructor merges remote per-machine settings
 * in as the settings initialize, and BuildInjector turns the PROVIDERTYPE and DSNDB values into
 * the REST application. Application_Start runs all startup under the application lock: it starts
 * ApplicationStartAsync and the main preload, runs diagnostics, routing, audit, maintenance,
 * operation, Hangfire and machine-key setup in between, waits for both tasks, then starts rule
 * loading without waiting. Application_End stops Hangfire, and Application_PreSendRequestHeaders
 * applies the header service's steps to each response.
 */
using PrireNor.Configuration.Assembly;
using PrireNor.UI.WFBiz;
using Prirenor.DA;
using Prirenor.DependencyInjector;
using Prirenor.Injection;
using Prirenor.Scheduler.Framework.Hangfire;
using Prirenor.Settings;
using Prirenor.Trace.Audit.Logs;
using Prirenor.Trace.Audit.Logs.Model.Business;
using Prirenor.Trace.Audit.Logs.Model.Enums;
using Prirenor.UtilCommon;
using PrireNor.Util.MaintenanceWindow;
using Prirenor.WarmUp.Loaders;
using Prirenor.WarmUp.Loaders.Factory;
using PrireNor.Commons.Security;
using PrireNor.Configuration.Web.Headers;
using PrireNor.Configuration.Web.Settings;
using PrireNor.Web.Services;
using PrireNor.Web.Services.WCF;
using System.Threading.Tasks;
using Prirenor.Metadata.Diagnostics;
using Prirenor.Metadata.Interfaces;
using PrivaTo.Rest;
using PrivaTo.Rest.Configuration;
using PrireNor.Authentication;
using PrireNor.OAuth2;

namespace PrivaTo
{
    using PrireNor.Configuration.Web.Settings;
    using PrireNor.Web.Interfaces.Operations;
    using System;
    using System.Threading;
    using System.Linq;
    using System.Reflection;
    using System.Web;
    using System.Web.Routing;
    using System.Web.Services;
    using System.Web.SessionState;

    using Prirenor.Diagnostics.Collector;

    using PrireNor.Cache;
    using System.Web.Http;
	using PrireNor.Web.Injection;

	public class Global : CGlobalAsax
	{
		/// <summary>
		/// Attaches the handler once per AppDomain; settings that finished initializing before this
		/// runs never pass through it.
		/// </summary>
		static Global()
		{
			CSettingsFactory.OnSettingsInitialized += (o, args) =>
			{
				var remoteSettings = CRemoteSettingLoadService.LoadSettingForVirtualMachine();
				foreach (var key in remoteSettings.Keys)
				{
					// A remote value replaces any local value under the same key, while local keys
					// missing from the remote set are kept.
					args.Settings[key] = remoteSettings[key];
				}
			};
		}

		protected override IRestApplication BuildInjector()
		{
		    // Reads the provider type and DSN from the current settings, which include any remote
		    // overrides merged by the static constructor's handler.
		    var connectionConfiguration = new CConfiguration(CSettingsFactory.Settings["PROVIDERTYPE"], 
		    	CSettingsFactory.Settings["DSNDB"]);
            var restApplicationBuilder = new RestApplicationBuilder(connectionConfiguration);
            var restApplication = ApplicationFactory.Instance.BuildApplication(restApplicationBuilder, false);

		    return restApplication;
		}

		/// <summary>
		/// Handles the Start event of the Application control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void Application_Start(object sender, EventArgs e)
		{
            // The lock is held for the whole of startup, so other code locking Application waits
            // until it ends; the finally block releases it even when a step throws.
            this.Application.Lock();
            try
            {
                // Registering the load-time event handler
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

                // Mono, the host here, has no AppDomain resource monitoring (its setter throws).
                if (Type.GetType("Mono.Runtime") == null)
                    AppDomain.MonitoringIsEnabled = true;

                // Async application_start
                var applicationAsyncTasks = ApplicationStartAsync();

                // Runs while the tasks returned by ApplicationStartAsync may still be in progress.
                InitDiagnostics();

                var loaderFactory = ServiceLocator.GlobalLazyComponentForLegacyCode<ILoadersFactory>.Service;
                // The main preload starts here and is only awaited at WaitAll, so it overlaps
                // every synchronous step in between.
                var preLoadAppTask = loaderFactory.GetInstance(LoaderType.MAIN).LoadAsync(Server);

                ConfigureRoutes();

                PrirenorDiagnostics.Finish();

                ProtocolUtilities.EnableTLSSupport();//issue 175775

                AddToAuditLog();

                ServiceLocator.GlobalLazyComponentForLegacyCode<IMaintenanceWindowManager>.Service.StartMaintenceWindowPoll();

                //Execute operations in-process status "F -> finished"
                ServiceLocator.GlobalLazyComponentForLegacyCode<IOperationFacade>.Service.FinishAllOperationsInProcess();

                ServiceLocator.GlobalLazyComponentForLegacyCode<IHangfireManager>.Service.Run();

                ServiceLocator.GlobalLazyComponentForLegacyCode<ISettingLoadService>.Service.SetMachineKeyConfiguration();

                // Blocks until both the async startup tasks and the main preload finish; a failure
                // in either comes out of Application_Start as an AggregateException, after the
                // finally block unlocks.
                Task.WaitAll(applicationAsyncTasks, preLoadAppTask);

                // Rule loading starts only after the main preload has completed, and its task is
                // not awaited, so it may still be running when startup returns and the lock is
                // released.
                var preRulesTask = loaderFactory.GetInstance(LoaderType.RULE).LoadAsync(Server);
            }
            finally
            {
                this.Application.UnLock();
            }
        }

		/// <summary>
		/// Handles the End event of the Application control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void Application_End(Object sender, EventArgs e)
		{
			// Close & Free All HangFire instances
            ServiceLocator.GlobalLazyComponentForLegacyCode<IHangfireManager>.Service.Finish();

			// Hangfire instances are stopped before the base end handler runs.
			base.Application_End(sender, e);
		}

		/// <summary>
		/// Runs before each response's headers go out and applies the header service's steps in the
		/// order listed, every step working on the same Response.
		/// </summary>
		protected void Application_PreSendRequestHeaders()
		{
			var headerService = ServiceLocator.GlobalLazyComponentForLegacyCode<IHeaderManagerService>.Service;
		    headerService.AddRequiredHeaders(Response);
		    headerService.RemoveRequiredHeaders(Response);
		    headerService.IncludeCacheControlHeaders(Request, Response);
		    headerService.AddSameSiteHeaders(Request, Response);
		    headerService.RemoveSameSiteHeaders(Request, Response);
		    headerService.AddCORSHeader(Request, Response);
		    headerService.AddXFrameHeader(Request, Response);
		    headerService.AddCharsetUft8ToStaticContent(Response);
		    headerService.AddSameSiteStrictHeader(Response, Request);
		}

        #region dependency context made global to be accessed within this context

        /// <summary>
        /// Defines the routing of the application
        /// </summary>
        private void ConfigureRoutes()
        {
            // The SOA service route is added to the route table before the Web API configuration
            // runs with _prirenorWebApplication.
            RegisterRoutes(RouteTable.Routes);

            GlobalConfiguration.Configure(c =>
                                          {
                                              WebApiConfig.Register(c, _prirenorWebApplication);
                                          });
        }

		/// <summary>
		/// Registers the soa service routes.
		/// </summary>
		/// <param name="routes">The routes.</param>
		private void RegisterRoutes(RouteCollection routes)
		{
			routes.MapServiceRoute("WorkflowEngineSOA", "webservices/WorkflowEngineSOA", "~/webservices/WorkflowEngineSOA.asmx");
		}

		#region "Global.asax initialize"

		/// <summary>
		/// Initializes the Diagnostics
		/// </summary>
		private void InitDiagnostics()
        {
            var settingService = ServiceLocator.GlobalLazyComponentForLegacyCode<ISettingLoadService>.Service;
            settingService.LoadPrirenorDiagnosticsSettings();
        }

		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// Called when the runtime cannot resolve an assembly by itself; whatever the manager
			// returns is used, and a null return leaves the load failing as it would without the
			// handler.
			return CAssemblyManagerService.Instance.LoadFirstAssemblyFoundInArgs(args);
		}

		/// <summary>
		/// Generates a log in audit file when the application is started
		/// </summary>
		private void AddToAuditLog()
        {
            var auditService = ServiceLocator.GlobalLazyComponentForLegacyCode<IAuditLogger>.Service;
			auditService.Log(new SystemChangesEvent(EventSubType.SystemChanges.SystemStarted));
		}
        #endregion
        #endregion

        #region Diagnostics support

        private string GetDiagnosticsEventSettings()
        {
            var metaDataManager = ServiceLocator.GlobalLazyComponentForLegacyCode<IMetadataManager>.Service;
            var select = "{\"select\":[{\"type\":\"CollectorThresholds\",\"data\":\"*\"}]}";

            var result = metaDataManager.GetByQuery<CollectorThresholds>(select);
            // Single throws InvalidOperationException unless the query returns exactly one
            // CollectorThresholds item; that item's Content is returned as the settings string.
            return result.Single().Content;  
        }

	    #endregion
	}
}

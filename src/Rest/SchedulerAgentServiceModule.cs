/*
 * Binds ISchedulerAgentService to SchedulerAgentService with singleton lifetime, so every
 * resolution of the interface shares one instance.
 */
using Prirenor.Injection.Attributes;
using Prirenor.Injection.Registration;
using PrireNor.Scheduler;
using PrireNor.Scheduler.AsynchExecution;

namespace PrivaTo.Rest
{
	public class SchedulerAgentServiceModule : IModule
	{
		public void Configure(IBinder binder)
		{
			binder.RegisterType<ISchedulerAgentService, SchedulerAgentService>(LifetimeScopeType.Singleton);
		}
	}
}

// Stand-in for the missing product library Prirenor.Scheduler.Framework.Hangfire: the background-job
// server, started by Run and stopped by Finish; this stand-in keeps only whether it runs.
using Prirenor.Injection.Attributes;

namespace Prirenor.Scheduler.Framework.Hangfire
{
    public partial interface IHangfireManager
    {
        void Run();

        void Finish();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class HangfireManager : IHangfireManager
    {
        public bool IsRunning { get; private set; }

        public void Run()
        {
            IsRunning = true;
        }

        public void Finish()
        {
            IsRunning = false;
        }
    }
}

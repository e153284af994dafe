// Stand-in for the missing product library Prirenor.DependencyInjector: builds an application
// from the modules its builder lists, keeping the container for the service locator.
using System;
using System.Linq;
using Prirenor.Injection;
using Prirenor.Injection.Applications;

namespace Prirenor.DependencyInjector
{
    public class ApplicationFactory
    {
        public static ApplicationFactory Instance { get; } = new ApplicationFactory();

        public Container Container { get; private set; }

        /// <summary>
        /// Configures every module of the builder on a new container, then builds the application
        /// class with its constructor's parameters. This stand-in resolves every service lazily,
        /// whatever verifyBindings says.
        /// </summary>
        public TApplication BuildApplication<TApplication>(IApplicationBuilder<TApplication> builder, bool verifyBindings)
        {
            var container = new Container();
            foreach (var module in builder.GetApplicationModules())
            {
                module.Configure(container);
            }
            Container = container;
            return container.GetInstance<TApplication>();
        }
    }
}

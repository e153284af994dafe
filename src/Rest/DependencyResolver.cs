/*
 * Lets Web API obtain controllers from an injected controllers factory: GetService and GetServices
 * ask it for an ApiController of the requested type, and yield null or an empty list when it has
 * none.
 */
using Prirenor.Injection.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Web.Http;
using System.Web.Http.Dependencies;

namespace PrivaTo.Rest
{
	[ExcludeFromCodeCoverage]
	[DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
	public class DependencyResolver : IDependencyResolver
	{
		private IControllersFactory _factory;

		public DependencyResolver(IControllersFactory factory)
		{
			_factory = factory;
		}

		/// <summary>
		/// Returns itself, so every request scope shares this singleton and its factory, and
		/// disposing a scope does nothing.
		/// </summary>
		public IDependencyScope BeginScope()
		{
			return this;
		}

		public object GetService(Type serviceType)
		{
			ApiController serviceToReturn;
			if (_factory.TryGetInstance(serviceType, out serviceToReturn))
			{
				return serviceToReturn;
			}
			
			return null;
		}

		public IEnumerable<object> GetServices(Type serviceType)
		{
			ApiController serviceToReturn;
			if (_factory.TryGetInstance(serviceType, out serviceToReturn))
			{
				return new List<object> { serviceToReturn };
			}

			return new List<object>();
		}

		public void Dispose()
		{
		}
	}
}

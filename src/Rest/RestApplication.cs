/*
 * Holds the Web API dependency resolver for the application and disposes it along with the
 * application.
 */
using System.Diagnostics.CodeAnalysis;
using PrireNor.Web.Injection;
using Prirenor.Injection.Registration;
using System.Web.Http.Dependencies;

namespace PrivaTo.Rest
{
	[ExcludeFromCodeCoverage]
	public class RestApplication : IRestApplication
	{
		/// <summary>
		/// Settable, so Dispose acts on whichever resolver is current at that time.
		/// </summary>
		public IDependencyResolver Resolver { get; set; }

		public RestApplication(IDependencyResolver resolver)
		{
			Resolver = resolver;
		}

		public void Dispose()
		{
			Resolver.Dispose();
		}
	}
}

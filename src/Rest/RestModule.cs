/*
 * Registers with the binder the default interface implementations declared in RestModule's own
 * assembly and namespace.
 */
using System.Diagnostics.CodeAnalysis;
using Prirenor.Injection.Registration;

namespace PrivaTo.Rest
{
	[ExcludeFromCodeCoverage]
	internal class RestModule : IModule
	{
		public void Configure(IBinder binder)
		{
			var @this = typeof (RestModule);
			binder.RegisterDefaultInterfaceImplementations(@this.Assembly, @this.Namespace, "PrivaTo.Rest");
		}
	}
}

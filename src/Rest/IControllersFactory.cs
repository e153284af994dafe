using System;
using System.Web.Http;
using Prirenor.Injection.Factories;

namespace PrivaTo.Rest
{
	/// <summary>
	/// Builds the ApiController bound to a controller type.
	/// </summary>
	public interface IControllersFactory : IFactory<Type, ApiController>
	{
	}
}

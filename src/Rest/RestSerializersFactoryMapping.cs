/*
 * Serves ApiController instances by controller type for DependencyResolver, as a single instance
 * built on FactoryBase. Types turns the bindings in ModelerServiceControllersFactoryTypes into a
 * dictionary keyed on each binding's Type. The explicit IFactory members forward to the matching
 * base-class lookups.
 */
using Prirenor.Injection.Factories;
using static Prirenor.Injection.Factories.Bind;
using Prirenor.Injection.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Web.Http;
using Prirenor.Injection;

namespace PrivaTo.Rest
{
	[ExcludeFromCodeCoverage]
	[DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
	internal class RestSerializersFactoryMapping : FactoryBase<Type, ApiController>, IControllersFactory
	{
		public RestSerializersFactoryMapping(IDependencyInjector injector)
			: base(injector)
		{
		}

		protected override Dictionary<Type, TypeBinding<ApiController>> Types
		{
			get
			{
                // The dictionary is rebuilt from the shared list on every read, so any later
                // change to the list shows up here. Add throws ArgumentException if two bindings
                // share a Type, which makes the whole read fail.
                var keyTypeMap = new Dictionary<Type, TypeBinding<ApiController>>();
                ModelerServiceControllersFactoryTypes.SerializerTypes.ForEach(
					serializerType =>
					{
						keyTypeMap.Add(serializerType.Type, serializerType);
					});

				return keyTypeMap;
			}
		}

        ApiController IFactory<Type, ApiController>.GetInstance(Type key)
        {
            return base.GetInstance(key);
        }

        bool IFactory<Type, ApiController>.TryGetInstance(Type key, out ApiController instance)
        {
            return base.TryGetInstance(key, out instance);
        }

        Dictionary<Type, ApiController> IFactory<Type, ApiController>.GetAllInstances()
        {
            return base.GetAllInstances();
        }

        ApiController IFactory<Type, ApiController>.GetInstance(Type key, params Func<object, object>[] assistedFields)
        {
            return base.GetInstance(key, assistedFields);
        }
    }
}

// Stand-in for the missing product library Prirenor.Injection: a small working injection
// container. Modules register bindings through IBinder; classes marked
// [DefaultInterfaceImplementation] are bound to their interfaces with their lifetime;
// constructors get their parameters from the container; factories build by key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using Prirenor.Injection.Attributes;
using Prirenor.Injection.Factories;

namespace Prirenor.Injection.Attributes
{
    public enum LifetimeScopeType
    {
        Transient,
        Singleton,
        Scoped,
        ControllerScope,
        Hierarchy,
        Request,
        PerServiceLocator,
        PerRequest,
        Instance,
        HttpRequestScope,
        CallScope
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DefaultInterfaceImplementationAttribute : Attribute
    {
        public LifetimeScopeType LifetimeScope { get; set; } = LifetimeScopeType.Transient;
    }
}

namespace Prirenor.Injection.Registration
{
    public interface IBinder
    {
        void RegisterType<TInterface, TImplementation>(LifetimeScopeType lifetimeScope) where TImplementation : TInterface;

        void RegisterDefaultInterfaceImplementations(Assembly assembly, params string[] namespaces);

        void RegisterInstance<TService>(TService instance);
    }

    public interface IModule
    {
        void Configure(IBinder binder);
    }
}

namespace Prirenor.Injection.Applications
{
    using Prirenor.Injection.Registration;

    public interface IApplicationBuilder<out TApplication>
    {
        List<IModule> GetApplicationModules();
    }
}

namespace Prirenor.Injection
{
    using Prirenor.Injection.Registration;

    public interface IDependencyInjector
    {
        object GetInstance(Type type);

        T GetInstance<T>();
    }

    /// <summary>
    /// The container: bindings from a service type to an implementation and a lifetime.
    /// </summary>
    public class Container : IDependencyInjector, IBinder, IDisposable
    {
        private class Binding
        {
            public Type Implementation;
            public LifetimeScopeType Lifetime;
        }

        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        private readonly object _lock = new object();

        public Container()
        {
            _singletons[typeof(IDependencyInjector)] = this;
        }

        public void RegisterType<TInterface, TImplementation>(LifetimeScopeType lifetimeScope) where TImplementation : TInterface
        {
            Register(typeof(TInterface), typeof(TImplementation), lifetimeScope);
        }

        public void RegisterDefaultInterfaceImplementations(Assembly assembly, params string[] namespaces)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var type in types)
            {
                var attribute = type.GetCustomAttribute<DefaultInterfaceImplementationAttribute>(false);
                if (attribute == null || type.IsAbstract || type.Namespace == null
                    || !namespaces.Any(ns => type.Namespace == ns || type.Namespace.StartsWith(ns + ".")))
                {
                    continue;
                }
                foreach (var service in type.GetInterfaces().Where(i => i != typeof(IDisposable)))
                {
                    Register(service.IsGenericType && type.IsGenericTypeDefinition ? service.GetGenericTypeDefinition() : service,
                        type, attribute.LifetimeScope);
                }
                Register(type, type, attribute.LifetimeScope);
            }
        }

        public void RegisterInstance<TService>(TService instance)
        {
            lock (_lock)
            {
                _singletons[typeof(TService)] = instance;
            }
        }

        private void Register(Type service, Type implementation, LifetimeScopeType lifetime)
        {
            lock (_lock)
            {
                _bindings[service] = new Binding { Implementation = implementation, Lifetime = lifetime };
            }
        }

        public T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T));
        }

        public object GetInstance(Type type)
        {
            return Resolve(type, new Stack<Type>());
        }

        public bool IsBound(Type type)
        {
            return _bindings.ContainsKey(type) || _singletons.ContainsKey(type);
        }

        private object Resolve(Type type, Stack<Type> path)
        {
            object instance;
            if (_singletons.TryGetValue(type, out instance))
            {
                return instance;
            }
            Binding binding;
            if (!_bindings.TryGetValue(type, out binding) && type.IsGenericType
                && _bindings.TryGetValue(type.GetGenericTypeDefinition(), out binding))
            {
                binding = new Binding
                {
                    Implementation = binding.Implementation.MakeGenericType(type.GetGenericArguments()),
                    Lifetime = binding.Lifetime
                };
            }
            if (binding == null)
            {
                if (type.IsInterface || type.IsAbstract || type.IsPrimitive || type == typeof(string))
                {
                    throw new InvalidOperationException("No binding for " + type.FullName + Trail(path));
                }
                binding = new Binding { Implementation = type, Lifetime = LifetimeScopeType.Transient };
            }
            switch (binding.Lifetime)
            {
                case LifetimeScopeType.Singleton:
                case LifetimeScopeType.Hierarchy:
                case LifetimeScopeType.PerServiceLocator:
                    lock (_lock)
                    {
                        if (!_singletons.TryGetValue(binding.Implementation, out instance))
                        {
                            instance = Create(binding.Implementation, path);
                            _singletons[binding.Implementation] = instance;
                        }
                    }
                    return instance;
                case LifetimeScopeType.Scoped:
                case LifetimeScopeType.ControllerScope:
                case LifetimeScopeType.Request:
                case LifetimeScopeType.PerRequest:
                case LifetimeScopeType.HttpRequestScope:
                    var context = HttpContext.Current;
                    if (context == null)
                    {
                        return Create(binding.Implementation, path);
                    }
                    var key = "Prirenor.Injection:" + binding.Implementation.AssemblyQualifiedName;
                    instance = context.Items[key];
                    if (instance == null)
                    {
                        instance = Create(binding.Implementation, path);
                        context.Items[key] = instance;
                    }
                    return instance;
                default:
                    return Create(binding.Implementation, path);
            }
        }

        private object Create(Type implementation, Stack<Type> path)
        {
            if (path.Contains(implementation))
            {
                throw new InvalidOperationException("Circular dependency on " + implementation.FullName + Trail(path));
            }
            var constructor = implementation.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(c => !c.IsPrivate)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                throw new InvalidOperationException("No constructor for " + implementation.FullName + Trail(path));
            }
            path.Push(implementation);
            try
            {
                var arguments = constructor.GetParameters()
                    .Select(p => p.HasDefaultValue && !IsBound(p.ParameterType) ? p.DefaultValue : Resolve(p.ParameterType, path))
                    .ToArray();
                return constructor.Invoke(arguments);
            }
            finally
            {
                path.Pop();
            }
        }

        private static string Trail(Stack<Type> path)
        {
            return path.Count == 0 ? string.Empty : " (needed by " + string.Join(" <- ", path.Select(t => t.Name)) + ")";
        }

        public void Dispose()
        {
            foreach (var disposable in _singletons.Values.OfType<IDisposable>().Where(d => d != this).ToList())
            {
                disposable.Dispose();
            }
            _singletons.Clear();
        }
    }
}

namespace Prirenor.Injection
{
    public static partial class ServiceLocator
    {
        /// <summary>
        /// Resolves from the container that the application built last.
        /// </summary>
        public static class GlobalLazyComponentForLegacyCode<T>
        {
            public static T Service
            {
                get
                {
                    var container = Prirenor.DependencyInjector.ApplicationFactory.Instance.Container;
                    if (container == null)
                    {
                        throw new InvalidOperationException("The application has not been built: " + typeof(T).FullName);
                    }
                    return container.GetInstance<T>();
                }
            }
        }
    }
}

namespace Prirenor.Injection.Factories
{
    /// <summary>
    /// Type bindings of a factory: Bind.To&lt;T&gt;() names the type that a key builds.
    /// </summary>
    public static class Bind
    {
        public static TypeBinding To<T>()
        {
            return new TypeBinding(typeof(T));
        }

        public class TypeBinding
        {
            public TypeBinding(Type type)
            {
                Type = type;
            }

            public Type Type { get; }
        }

        public class TypeBinding<TBase>
        {
            public TypeBinding(Type type)
            {
                Type = type;
            }

            public Type Type { get; }

            public static implicit operator TypeBinding<TBase>(TypeBinding binding)
            {
                if (!typeof(TBase).IsAssignableFrom(binding.Type))
                {
                    throw new InvalidCastException(binding.Type.FullName + " is no " + typeof(TBase).FullName);
                }
                return new TypeBinding<TBase>(binding.Type);
            }
        }
    }

    public interface IFactory<TKey, TBase>
    {
        TBase GetInstance(TKey key);

        bool TryGetInstance(TKey key, out TBase instance);

        Dictionary<TKey, TBase> GetAllInstances();

        TBase GetInstance(TKey key, params Func<object, object>[] assistedFields);
    }

    /// <summary>
    /// Builds the type bound to a key through the container.
    /// </summary>
    public abstract class FactoryBase<TKey, TBase> : IFactory<TKey, TBase>
    {
        private readonly IDependencyInjector _injector;

        protected FactoryBase(IDependencyInjector injector)
        {
            _injector = injector;
        }

        protected abstract Dictionary<TKey, Bind.TypeBinding<TBase>> Types { get; }

        public TBase GetInstance(TKey key)
        {
            TBase instance;
            if (!TryGetInstance(key, out instance))
            {
                throw new KeyNotFoundException("Nothing is bound to " + key);
            }
            return instance;
        }

        public bool TryGetInstance(TKey key, out TBase instance)
        {
            Bind.TypeBinding<TBase> binding;
            if (key == null || !Types.TryGetValue(key, out binding))
            {
                instance = default(TBase);
                return false;
            }
            instance = (TBase)_injector.GetInstance(binding.Type);
            return true;
        }

        public Dictionary<TKey, TBase> GetAllInstances()
        {
            return Types.ToDictionary(pair => pair.Key, pair => (TBase)_injector.GetInstance(pair.Value.Type));
        }

        /// <summary>
        /// Builds the instance, then hands it to each assisted-field function in turn.
        /// </summary>
        public TBase GetInstance(TKey key, params Func<object, object>[] assistedFields)
        {
            object instance = GetInstance(key);
            foreach (var assist in assistedFields ?? new Func<object, object>[0])
            {
                instance = assist(instance) ?? instance;
            }
            return (TBase)instance;
        }
    }
}

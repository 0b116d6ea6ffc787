// Stand-in for MvvmCross 5's IoC container (Mvx, MvxSimpleIoCContainer, the CreatableTypes registration helpers): constructs with constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform.IoC;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        public static T Resolve<T>()
            where T : class
        {
            return (T)MvxSimpleIoCContainer.Instance.Resolve(typeof(T));
        }

        public static void RegisterSingleton<TInterface>(TInterface theObject)
            where TInterface : class
        {
            MvxSimpleIoCContainer.Instance.RegisterSingleton(typeof(TInterface), theObject);
        }

        public static void RegisterType<TFrom, TTo>()
            where TFrom : class
            where TTo : class, TFrom
        {
            MvxSimpleIoCContainer.Instance.RegisterType(typeof(TFrom), typeof(TTo));
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            MvxSimpleIoCContainer.Instance.RegisterLazySingleton(typeof(TInterface), typeof(TType));
        }

        public static void ConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            var container = MvxSimpleIoCContainer.Instance;
            container.RegisterSingleton(typeof(TInterface), container.IocConstruct(typeof(TType)));
        }

        public static T IocConstruct<T>()
            where T : class
        {
            return (T)MvxSimpleIoCContainer.Instance.IocConstruct(typeof(T));
        }
    }
}

namespace MvvmCross.Platform.IoC
{
    /// <summary>
    /// The container that Mvx uses. Initialize replaces it with an empty one.
    /// </summary>
    public class MvxSimpleIoCContainer
    {
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        public static MvxSimpleIoCContainer Instance { get; private set; }

        public static MvxSimpleIoCContainer Initialize()
        {
            Instance = new MvxSimpleIoCContainer();
            return Instance;
        }

        public bool CanResolve(Type type)
        {
            lock (_resolvers)
                return _resolvers.ContainsKey(type);
        }

        public object Resolve(Type type)
        {
            Func<object> resolver;
            lock (_resolvers)
            {
                // A type with nothing registered throws InvalidOperationException in this stub,
                // whereas the MvvmCross container throws its own MvxIoCResolveException.
                if (!_resolvers.TryGetValue(type, out resolver))
                    throw new InvalidOperationException($"Failed to resolve type {type.FullName}: nothing is registered for it");
            }
            return resolver();
        }

        public void RegisterSingleton(Type type, object instance)
        {
            Register(type, () => instance);
        }

        public void RegisterType(Type fromType, Type toType)
        {
            Register(fromType, () => IocConstruct(toType));
        }

        public void RegisterLazySingleton(Type type, Type implementationType)
        {
            Register(type, LazySingleton(implementationType));
        }

        internal void Register(Type type, Func<object> resolver)
        {
            lock (_resolvers)
                _resolvers[type] = resolver;
        }

        /// <summary>
        /// Constructs the type on the first call and returns that instance on every later call.
        /// </summary>
        internal Func<object> LazySingleton(Type implementationType)
        {
            var sync = new object();
            object instance = null;
            return () =>
            {
                lock (sync)
                {
                    if (instance == null)
                        instance = IocConstruct(implementationType);
                    return instance;
                }
            };
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be resolved or have a
        /// default value.
        /// </summary>
        public object IocConstruct(Type type)
        {
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                throw new InvalidOperationException($"Failed to construct {type.FullName}: no public constructor has only resolvable parameters");

            var arguments = constructor.GetParameters()
                .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                .ToArray();
            return constructor.Invoke(arguments);
        }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
        {
            return types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
        }

        public static IEnumerable<Type> Except(this IEnumerable<Type> types, params Type[] except)
        {
            return types.Where(t => !except.Contains(t));
        }

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces(), t));
        }

        /// <summary>
        /// Every service type of a pair resolves to the same instance, built on first resolve.
        /// </summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var container = MvxSimpleIoCContainer.Instance;
            foreach (var pair in pairs)
            {
                var singleton = container.LazySingleton(pair.ImplementationType);
                foreach (var serviceType in pair.ServiceTypes)
                    container.Register(serviceType, singleton);
            }
        }

        public class ServiceTypeAndImplementationTypePair
        {
            public ServiceTypeAndImplementationTypePair(IList<Type> serviceTypes, Type implementationType)
            {
                ServiceTypes = serviceTypes;
                ImplementationType = implementationType;
            }

            public IList<Type> ServiceTypes { get; }
            public Type ImplementationType { get; }
        }
    }
}

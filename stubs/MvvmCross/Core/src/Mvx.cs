// Stand-in for MvvmCross 3.5 (Cirrious.CrossCore): Cirrious.CrossCore.Mvx, the IoC container. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.CrossCore
{
    /// <summary>
    /// Process-wide IoC container: singletons, lazy singletons and types built anew on every resolve.
    /// Construction uses the FIRST public constructor and resolves each of its parameters.
    /// </summary>
    public static class Mvx
    {
        private static readonly object SyncRoot = new object();
        private static readonly Dictionary<Type, Func<object>> Resolvers = new Dictionary<Type, Func<object>>();

        public static T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public static bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var service);
            resolved = (T)service;
            return found;
        }

        public static void RegisterSingleton<TInterface>(TInterface service) where TInterface : class
        {
            Register(typeof(TInterface), () => service);
        }

        public static TInterface ConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            var service = (TInterface)IocConstruct(typeof(TType));
            RegisterSingleton(service);
            return service;
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            LazyConstructAndRegisterSingleton<TInterface>(() => (TInterface)IocConstruct(typeof(TType)));
        }

        public static void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            var lazy = new Lazy<TInterface>(constructor);
            Register(typeof(TInterface), () => lazy.Value);
        }

        public static void RegisterType<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            Register(typeof(TInterface), () => IocConstruct(typeof(TType)));
        }

        /// <summary>
        /// Builds the type with its first public constructor; a parameter nothing resolves takes its
        /// default when optional, otherwise construction fails.
        /// </summary>
        public static object IocConstruct(Type type)
        {
            var constructor = type.GetConstructors().FirstOrDefault();
            if (constructor == null)
            {
                throw new MvxException("No public constructor found for " + type.FullName);
            }

            var arguments = new List<object>();
            foreach (var parameter in constructor.GetParameters())
            {
                if (TryResolve(parameter.ParameterType, out var argument))
                {
                    arguments.Add(argument);
                }
                else if (parameter.IsOptional)
                {
                    arguments.Add(parameter.DefaultValue);
                }
                else
                {
                    throw new MvxException("Failed to resolve parameter " + parameter.Name + " of type "
                        + parameter.ParameterType.FullName + " when creating " + type.FullName);
                }
            }

            return constructor.Invoke(arguments.ToArray());
        }

        private static object Resolve(Type type)
        {
            if (!TryResolve(type, out var service))
            {
                throw new MvxException("Failed to resolve type " + type.FullName);
            }

            return service;
        }

        private static bool TryResolve(Type type, out object service)
        {
            Func<object> resolver;
            lock (SyncRoot)
            {
                Resolvers.TryGetValue(type, out resolver);
            }

            service = resolver?.Invoke();
            return resolver != null;
        }

        private static void Register(Type type, Func<object> resolver)
        {
            lock (SyncRoot)
            {
                Resolvers[type] = resolver;
            }
        }
    }
}

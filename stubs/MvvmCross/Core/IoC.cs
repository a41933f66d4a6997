// Replacement for MvvmCross written for this project: the IoC container (constructor injection, singletons,
// lazy singletons, CreatableTypes-style registration) and the static Mvx entry point.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using MvvmCross.Exceptions;
using MvvmCross.IoC;

namespace MvvmCross.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message) : base(message) { }
        public MvxException(Exception innerException, string message) : base(message, innerException) { }
    }

    public class MvxIoCResolveException : MvxException
    {
        public MvxIoCResolveException(string message) : base(message) { }
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterType(Type tFrom, Type tTo);
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, object theObject);
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
        TInterface ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
    }

    /// <summary>Thread-safe container. Singletons are built once and shared;
    /// types are built through their public constructor with the most parameters that can all be resolved.</summary>
    public class MvxIoCProvider : IMvxIoCProvider
    {
        readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();
        readonly object _lock = new object();

        /// <summary>Creates a new empty container and makes it the current <see cref="Mvx.IoCProvider"/>.</summary>
        public static IMvxIoCProvider Initialize() => Mvx.IoCProvider = new MvxIoCProvider();

        Func<object> Resolver(Type type) { lock (_lock) return _resolvers.TryGetValue(type, out var r) ? r : null; }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));
        public virtual bool CanResolve(Type type) => Resolver(type) != null;
        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));
        public virtual object Resolve(Type type)
        {
            var resolver = Resolver(type) ?? throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}");
            return resolver();
        }
        public bool TryResolve<T>(out T resolved) where T : class
        {
            var ok = TryResolve(typeof(T), out var o);
            resolved = o as T;
            return ok;
        }
        public virtual bool TryResolve(Type type, out object resolved)
        {
            var resolver = Resolver(type);
            resolved = resolver?.Invoke();
            return resolver != null;
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));
        /// <summary>
        /// There is no circular-reference check here. MvvmCross's container by default detects a
        /// type whose construction needs itself, directly or through other registrations, and
        /// throws. Here such a chain keeps constructing until the stack runs out.
        /// </summary>
        public virtual object IoCConstruct(Type type)
        {
            var ctors = type.GetTypeInfo().DeclaredConstructors.Where(c => c.IsPublic && !c.IsStatic)
                .OrderByDescending(c => c.GetParameters().Length).ToList();
            if (ctors.Count == 0) throw new MvxIoCResolveException($"Failed to construct {type.FullName}: no public constructor");
            var ctor = ctors.FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType))) ?? ctors[0];
            var args = ctor.GetParameters().Select(p =>
                TryResolve(p.ParameterType, out var v) ? v
                : p.HasDefaultValue ? p.DefaultValue
                : throw new MvxIoCResolveException($"Failed to resolve parameter {p.Name} of type {p.ParameterType.FullName} when creating {type.FullName}")).ToArray();
            try { return ctor.Invoke(args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        void Set(Type type, Func<object> resolver) { lock (_lock) _resolvers[type] = resolver; }
        /// <summary>Builds once on first call, under a lock; a failed build is retried on the next call.</summary>
        internal static Func<object> Lazily(Func<object> create)
        {
            object value = null, gate = new object();
            var done = false;
            return () =>
            {
                lock (gate)
                {
                    if (!done) { value = create(); done = true; }
                    return value;
                }
            };
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => RegisterType(typeof(TFrom), typeof(TTo));
        public virtual void RegisterType(Type tFrom, Type tTo) => Set(tFrom, () => IoCConstruct(tTo));
        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class => Set(typeof(TInterface), () => constructor());
        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class => RegisterSingleton(typeof(TInterface), theObject);
        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class => RegisterSingleton(typeof(TInterface), () => theConstructor());
        public virtual void RegisterSingleton(Type tInterface, object theObject) => Set(tInterface, () => theObject);
        public virtual void RegisterSingleton(Type tInterface, Func<object> theConstructor) => Set(tInterface, Lazily(theConstructor));
        public TInterface ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            var instance = IoCConstruct<TType>();
            RegisterSingleton<TInterface>(instance);
            return instance;
        }
        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton(typeof(TInterface), () => IoCConstruct(typeof(TType)));
    }

    /// <summary>An implementation type and the service types it is registered as.</summary>
    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }
        public List<Type> ServiceTypes { get; }
        public Type ImplementationType { get; }
    }

    /// <summary>Registration by convention: <c>CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton()</c>.</summary>
    public static class MvxTypeExtensions
    {
        /// <summary>Non-abstract, non-generic classes with a public constructor (public or internal classes).</summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
            => assembly.DefinedTypes.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                && t.DeclaredConstructors.Any(c => c.IsPublic && !c.IsStatic)).Select(t => t.AsType());
        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith) => types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
        public static IEnumerable<Type> StartingWith(this IEnumerable<Type> types, string startingWith) => types.Where(t => t.Name.StartsWith(startingWith, StringComparison.Ordinal));
        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetTypeInfo().ImplementedInterfaces.ToList(), t));
        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsTypes(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(new List<Type> { t }, t));
        /// <summary>One shared instance per implementation type, built on first resolution of any of its service types.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            foreach (var pair in pairs.ToList())
            {
                var instance = MvxIoCProvider.Lazily(() => Mvx.IoCProvider.IoCConstruct(pair.ImplementationType));
                foreach (var service in pair.ServiceTypes) Mvx.IoCProvider.RegisterSingleton(service, instance);
            }
        }
        public static void RegisterAsSingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            foreach (var pair in pairs.ToList())
            {
                var instance = Mvx.IoCProvider.IoCConstruct(pair.ImplementationType);
                foreach (var service in pair.ServiceTypes) Mvx.IoCProvider.RegisterSingleton(service, instance);
            }
        }
        public static void RegisterAsDynamic(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            foreach (var pair in pairs.ToList())
                foreach (var service in pair.ServiceTypes) Mvx.IoCProvider.RegisterType(service, pair.ImplementationType);
        }
    }

    /// <summary>Kept for the Droid's linker list; property injection is not used by the project.</summary>
    public class MvxPropertyInjector
    {
    }
}

namespace MvvmCross
{
    /// <summary>Static access to the current container (created empty on first use).</summary>
    public static class Mvx
    {
        static IMvxIoCProvider _ioCProvider;

        public static IMvxIoCProvider IoCProvider
        {
            // Without any setup, this creates an empty container on first read. In MvvmCross the
            // property stays null until MvxIoCProvider.Initialize has run.
            get => LazyInitializer.EnsureInitialized(ref _ioCProvider, () => new MvxIoCProvider());
            set => _ioCProvider = value;
        }

        public static T Resolve<T>() where T : class => IoCProvider.Resolve<T>();
        public static object Resolve(Type type) => IoCProvider.Resolve(type);
        public static bool TryResolve<T>(out T resolved) where T : class => IoCProvider.TryResolve(out resolved);
        public static bool CanResolve<T>() where T : class => IoCProvider.CanResolve<T>();
        public static T IoCConstruct<T>() where T : class => IoCProvider.IoCConstruct<T>();
        public static void RegisterSingleton<T>(T instance) where T : class => IoCProvider.RegisterSingleton(instance);
        public static void RegisterSingleton<T>(Func<T> constructor) where T : class => IoCProvider.RegisterSingleton(constructor);
        public static void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => IoCProvider.RegisterType<TFrom, TTo>();
        public static void RegisterType<T>(Func<T> constructor) where T : class => IoCProvider.RegisterType(constructor);
        public static TInterface ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => IoCProvider.ConstructAndRegisterSingleton<TInterface, TType>();
        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => IoCProvider.LazyConstructAndRegisterSingleton<TInterface, TType>();
    }
}

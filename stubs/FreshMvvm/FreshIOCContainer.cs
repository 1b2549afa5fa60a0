// Stands in for the container behind FreshMvvm's FreshIOC: registrations by type and name (the
// newest wins); resolution of a registered instance or type, or of an unregistered concrete class
// by constructor injection (the constructor with the most parameters that can all be resolved).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FreshMvvm
{
    /// <summary>
    /// Keeps registrations keyed by type and name, where a later one replaces an earlier one; an
    /// instance registration returns that object, and a type registration builds its implementation
    /// on first resolve and keeps it. An unregistered concrete class is built anew on each resolve:
    /// public constructors are tried from most parameters down, and the first whose parameters are
    /// all registered, constructable or defaulted is used. The chain set holds the types being
    /// built, so a type that needs itself fails instead of recursing.
    /// </summary>
    internal class FreshIOCContainer : IFreshIOC
    {
        private readonly ConcurrentDictionary<Tuple<Type, string>, Registration> _registrations = new ConcurrentDictionary<Tuple<Type, string>, Registration>();

        private class Registration
        {
            public object Instance;
            public Type ImplementationType;
        }

        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            Register(instance, string.Empty);
        }

        public void Register<RegisterType>(RegisterType instance, string name) where RegisterType : class
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            _registrations[Key(typeof(RegisterType), name)] = new Registration { Instance = instance };
        }

        public void Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            _registrations[Key(typeof(RegisterType), string.Empty)] = new Registration { ImplementationType = typeof(RegisterImplementation) };
        }

        public void Unregister<RegisterType>(string name) where RegisterType : class
        {
            Registration removed;
            _registrations.TryRemove(Key(typeof(RegisterType), name), out removed);
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        public ResolveType Resolve<ResolveType>(string name) where ResolveType : class
        {
            Registration registration;
            if (!_registrations.TryGetValue(Key(typeof(ResolveType), name), out registration))
            {
                throw new InvalidOperationException($"Nothing is registered as {typeof(ResolveType).FullName} under the name \"{name}\".");
            }

            return (ResolveType)FromRegistration(registration, new HashSet<Type>());
        }

        public object Resolve(Type resolveType)
        {
            if (resolveType == null)
            {
                throw new ArgumentNullException(nameof(resolveType));
            }

            return ResolveCore(resolveType, new HashSet<Type>());
        }

        private static Tuple<Type, string> Key(Type type, string name)
        {
            return Tuple.Create(type, name ?? string.Empty);
        }

        private object ResolveCore(Type type, HashSet<Type> chain)
        {
            Registration registration;
            if (_registrations.TryGetValue(Key(type, string.Empty), out registration))
            {
                return FromRegistration(registration, chain);
            }

            if (!IsConstructable(type))
            {
                throw new InvalidOperationException($"{type.FullName} is not registered and cannot be constructed.");
            }

            return Construct(type, chain);
        }

        private object FromRegistration(Registration registration, HashSet<Type> chain)
        {
            if (registration.Instance == null)
            {
                lock (registration)
                {
                    if (registration.Instance == null)
                    {
                        registration.Instance = Construct(registration.ImplementationType, chain);
                    }
                }
            }

            return registration.Instance;
        }

        private object Construct(Type type, HashSet<Type> chain)
        {
            if (!chain.Add(type))
            {
                throw new InvalidOperationException($"{type.FullName} depends on itself.");
            }

            try
            {
                foreach (var constructor in Constructors(type))
                {
                    var parameters = constructor.GetParameters();
                    if (!parameters.All(p => CanResolveParameter(p, chain)))
                    {
                        continue;
                    }

                    var arguments = parameters
                        .Select(p => CanResolve(p.ParameterType, chain) ? ResolveCore(p.ParameterType, chain) : p.DefaultValue)
                        .ToArray();
                    try
                    {
                        return constructor.Invoke(arguments);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        // A constructor's own exception is rethrown unwrapped, and resolution
                        // failures here are InvalidOperationException; FreshMvvm's TinyIoC
                        // container throws TinyIoCResolutionException instead, with the
                        // constructor's exception as its inner exception.
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }

                throw new InvalidOperationException($"No constructor of {type.FullName} has parameters that can all be resolved.");
            }
            finally
            {
                chain.Remove(type);
            }
        }

        private bool CanResolveParameter(ParameterInfo parameter, HashSet<Type> chain)
        {
            return CanResolve(parameter.ParameterType, chain) || parameter.HasDefaultValue;
        }

        private bool CanResolve(Type type, HashSet<Type> chain)
        {
            if (_registrations.ContainsKey(Key(type, string.Empty)))
            {
                return true;
            }

            if (!IsConstructable(type) || chain.Contains(type))
            {
                return false;
            }

            chain.Add(type);
            try
            {
                return Constructors(type).Any(c => c.GetParameters().All(p => CanResolveParameter(p, chain)));
            }
            finally
            {
                chain.Remove(type);
            }
        }

        private static IEnumerable<ConstructorInfo> Constructors(Type type)
        {
            return type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
        }

        private static bool IsConstructable(Type type)
        {
            return type.IsClass
                && !type.IsAbstract
                && !type.ContainsGenericParameters
                && type != typeof(string)
                && !typeof(Delegate).IsAssignableFrom(type);
        }
    }
}

// Stands in for FreshMvvm's IoC container contract: register an instance or a type, by type and
// optionally by name; resolve registered types and unregistered concrete classes.
using System;

namespace FreshMvvm
{
    public interface IFreshIOC
    {
        /// <summary>
        /// Registers an instance under its type; a later registration of the same type replaces it.
        /// </summary>
        void Register<RegisterType>(RegisterType instance) where RegisterType : class;

        /// <summary>
        /// Registers an instance under its type and a name; a later registration of the same type
        /// and name replaces it.
        /// </summary>
        void Register<RegisterType>(RegisterType instance, string name) where RegisterType : class;

        /// <summary>
        /// Registers an implementation type; one instance is built by constructor injection on the
        /// first resolve and handed out after that.
        /// </summary>
        void Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType;

        /// <summary>
        /// Removes the registration of this type under this name, if any.
        /// </summary>
        void Unregister<RegisterType>(string name) where RegisterType : class;

        ResolveType Resolve<ResolveType>() where ResolveType : class;

        ResolveType Resolve<ResolveType>(string name) where ResolveType : class;

        object Resolve(Type resolveType);
    }
}

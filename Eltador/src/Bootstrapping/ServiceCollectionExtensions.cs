using Microsoft.Extensions.DependencyInjection;

using System;

namespace Eltador.Bootstrapping
{
    public static class ServiceCollectionExtensions
    {
        // ReSharper disable once UnusedMember.Global
        /// <summary>
        /// Always get the same instance of the registered class as singleton.
        /// </summary>
        /// <typeparam name="TInterface">Interface of the class</typeparam>
        public static void RegisterInstance<TInterface>(
            this IServiceCollection serviceCollection,
            TInterface instance
        )
            where TInterface : class
        {
            // Registered only under TInterface, not under the instance's concrete type.
            serviceCollection.AddSingleton(instance);
        }

        /// <summary>
        /// Register an implementation to construct always when an interface is used as singleton.
        /// </summary>
        /// <typeparam name="TInterface">Interface of the class</typeparam>
        /// <typeparam name="TImplementation">Implementing class</typeparam>
        public static void RegisterInterfaceAndTypeSingleton<TInterface, TImplementation>(
            this IServiceCollection serviceCollection
            )
            where TInterface : class
            where TImplementation : class, TInterface
        {
            // The implementation itself is the singleton, so resolving TImplementation or
            // TInterface yields the same object; AddSingleton<TInterface, TImplementation>
            // alongside it would build a second instance.
            serviceCollection.AddSingleton<TImplementation>();
            // Transient here only means a fresh lookup each time; the object returned is still the
            // shared singleton.
            serviceCollection.AddTransient(serviceProvider
                => (TInterface)serviceProvider.GetRequiredService<TImplementation>());
        }

        // ReSharper disable once UnusedMember.Global
        /// <summary>
        /// Register an implementation to construct always when an interface is used.
        /// </summary>
        /// <typeparam name="TInterface">The interface that the calling class can use for dependency injection.</typeparam>
        /// <typeparam name="TImplementation">The class to return as a dependency.</typeparam>
        // ReSharper disable once UnusedMember.Global
        public static void RegisterType<TInterface, TImplementation>(
            this IServiceCollection serviceCollection
        )
            where TInterface : class
            where TImplementation : class, TInterface
        {
            // Both registrations are transient and independent, so every resolve of either type
            // constructs a new object.
            serviceCollection.AddTransient<TImplementation>();
            serviceCollection.AddTransient<TInterface, TImplementation>();
        }

        /// <summary>
        /// Register an implementation as singleton.
        /// </summary>
        /// <typeparam name="TImplementation">Class to get as singleton</typeparam>
        public static void RegisterSingleton<TImplementation>(
            this IServiceCollection serviceCollection
            )
            where TImplementation : class
        {
            serviceCollection.AddSingleton<TImplementation>();
        }

        /// <summary>
        /// Register a factory function that can be used to deferred create a new instance from the serviceProvider.
        /// </summary>
        /// <typeparam name="TImplementation">The class that the factory function should create.</typeparam>
        // ReSharper disable once UnusedMember.Global
        public static void RegisterFunc<TImplementation>(
            this IServiceCollection serviceCollection
            )
        {
            // The Func resolves only when called, so TImplementation must be registered elsewhere
            // or invoking it throws; its own lifetime decides whether calls share an object.
            serviceCollection.AddTransient(serviceProvider =>
                new Func<TImplementation>(serviceProvider.GetRequiredService<TImplementation>));
        }
    }
}

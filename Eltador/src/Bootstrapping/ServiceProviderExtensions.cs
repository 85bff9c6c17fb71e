using Microsoft.Extensions.DependencyInjection;

using System;
using System.Linq;
using System.Reflection;

namespace Eltador.Bootstrapping
{
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// Resolves a registered class as instance.
        /// </summary>
        /// <typeparam name="T">Interface of the class</typeparam>
        // ReSharper disable once UnusedMember.Global
        public static T Resolve<T>(this IServiceProvider services)
        {
            return services.GetRequiredService<T>();
        }

        /// <summary>
        /// Uses the dependencyOverrides to instantiate a type, implicitly resolves all other references with <see cref="IServiceProvider.GetRequiredService(Type)"/>. Contravenes good DI design and should be used sparingly.
        /// </summary>
        /// <typeparam name="T">Interface of the class</typeparam>
        public static T Resolve<T>(this IServiceProvider services, params DependencyOverride[] dependencyOverrides)
        {
            // Single() throws unless T has exactly one public constructor.
            var constructorInfo = typeof(T).GetConstructors().Single();

            // Parameters without a matching override must be registered, otherwise
            // GetRequiredService throws.
            var parameters = constructorInfo.GetParameters().Select(x => GetDependency(x.ParameterType))
                .ToArray();

            // Exceptions from the constructor arrive wrapped in TargetInvocationException.
            return (T)constructorInfo.Invoke(parameters);

            object GetDependency(Type type)
            {
                // Throws if two overrides share a Type; matching is exact, so a derived type never
                // fits a base-typed parameter.
                var dependencyOverride = dependencyOverrides.SingleOrDefault(x => x.Type == type);
                return dependencyOverride is null
                    ? services.GetRequiredService(type)
                    : dependencyOverride.Instance;
            }
        }
    }
}

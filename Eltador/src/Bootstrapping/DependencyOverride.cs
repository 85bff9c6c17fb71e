/*
 * Pairs an instance with the type it replaces; Create<T> keys it by the compile-time T, not the
 * instance's runtime type.
 */
using System;

namespace Eltador.Bootstrapping
{
    public class DependencyOverride
    {
        public required Type Type { get; init; }
        public required object Instance { get; init; }

        private DependencyOverride()
        {
        }

        public static DependencyOverride Create<T>(T instance) => new()
        {
            Type = typeof(T),
            Instance = instance!,
        };
    }
}

/*
 * Registers a concrete type as a singleton in a Unity container and maps an interface to that
 * type, so the interface mapping resolves through the concrete type's singleton registration. The
 * overloads can also pass injection members to the singleton registration, and a registration
 * name.
 */
using Unity;
using Unity.Lifetime;

namespace Eltador.Bootstrapping
{
    public static class UnityContainerExtensionMethods
    {
        public static void RegisterInterfaceAndTypeSingleton<TFrom, TTo>(this IUnityContainer container) where TTo : TFrom
        {
            // The singleton registration comes before the mapping, and the mapping is given no
            // lifetime of its own.
            container.RegisterSingleton<TTo>();
            container.RegisterType<TFrom, TTo>();
        }

        public static void RegisterInterfaceAndTypeSingleton<TFrom, TTo>(this IUnityContainer container, params Unity.Injection.InjectionMember[] injectionMembers) where TTo : TFrom
        {
            container.RegisterSingleton<TTo>(injectionMembers);
            container.RegisterType<TFrom, TTo>();
        }

        public static void RegisterInterfaceAndTypeSingleton<TFrom, TTo>(this IUnityContainer container, string name, params Unity.Injection.InjectionMember[] injectionMembers) where TTo : TFrom
        {
            container.RegisterSingleton<TTo>(name, injectionMembers);
            // Both registrations use the same name, so the named interface resolves through the
            // named singleton.
            container.RegisterType<TFrom, TTo>(name);
        }
    }
}

/*
 * Registers one IOperatingSystemDispatcher singleton chosen by the running operating system. It
 * checks macOS first, then Windows 5.1.2600 or later, then Linux, and throws
 * PlatformNotSupportedException for any other system. The bootstrapping helper is called by its
 * full name because this class has the same name.
 */
using Eltador.Bootstrapping;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Eltador.Threading;

public static class ServiceCollectionExtensions
{
    public static void RegisterOperatingSystemDispatcher(this IServiceCollection container)
    {
        if (OperatingSystem.IsMacOS())
        {
            Eltador.Bootstrapping.ServiceCollectionExtensions.RegisterInterfaceAndTypeSingleton<IOperatingSystemDispatcher, MacOsDispatcher>(container);
        }
        else if (OperatingSystem.IsWindowsVersionAtLeast(5, 1, 2600, 0))
        {
            Eltador.Bootstrapping.ServiceCollectionExtensions.RegisterInterfaceAndTypeSingleton<IOperatingSystemDispatcher, WindowsDispatcher>(container);
        }
        else if (OperatingSystem.IsLinux())
        {
            Eltador.Bootstrapping.ServiceCollectionExtensions.RegisterInterfaceAndTypeSingleton<IOperatingSystemDispatcher, LinuxDispatcher>(container);
        }
        else
        {
            throw new PlatformNotSupportedException();
        }
    }
}

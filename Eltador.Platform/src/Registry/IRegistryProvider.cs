using System.Runtime.Versioning;

namespace Eltador.Registry;

/// <summary>
/// Provides access to the registry.
/// </summary>
[SupportedOSPlatform("windows")]
public interface IRegistryProvider
{
    /// <inheritdoc cref="Microsoft.Win32.Registry.CurrentUser" />
    IRegistryKey GetCurrentUser();

    /// <inheritdoc cref="Microsoft.Win32.Registry.LocalMachine" />
    IRegistryKey GetLocalMachine();

    /// <inheritdoc cref="Microsoft.Win32.Registry.Users" />
    IRegistryKey GetUsers();
}

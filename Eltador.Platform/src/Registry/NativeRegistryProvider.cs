using System.Runtime.Versioning;

namespace Eltador.Registry;

/// <summary>
/// Provides the root keys of the Windows registry.
/// </summary>
[SupportedOSPlatform("windows")]
public class NativeRegistryProvider : IRegistryProvider
{
    /// <inheritdoc />
    public IRegistryKey GetCurrentUser() => new NativeRegistryKey(Microsoft.Win32.Registry.CurrentUser);

    /// <inheritdoc />
    public IRegistryKey GetLocalMachine() => new NativeRegistryKey(Microsoft.Win32.Registry.LocalMachine);

    /// <inheritdoc />
    public IRegistryKey GetUsers() => new NativeRegistryKey(Microsoft.Win32.Registry.Users);
}

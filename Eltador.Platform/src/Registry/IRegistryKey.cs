using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;

namespace Eltador.Registry;

/// <summary>
/// Represents a key-level node in the registry.
/// </summary>
[SupportedOSPlatform("windows")]
public interface IRegistryKey : IDisposable
{
    /// <inheritdoc cref="RegistryKey.CreateSubKey(string)"/>
    IRegistryKey CreateSubKey(string subkey);

    /// <inheritdoc cref="RegistryKey.DeleteSubKeyTree(string, bool)"/>
    void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey);

    /// <inheritdoc cref="RegistryKey.DeleteValue(string)"/>
    void DeleteValue(string name);

    /// <inheritdoc cref="RegistryKey.ToString()"/>
    string GetPath();

    /// <inheritdoc cref="RegistryKey.GetSubKeyNames"/>
    string[] GetSubKeyNames();

    /// <inheritdoc cref="RegistryKey.GetValue(string)"/>
    object? GetValue(string name);

    /// <inheritdoc cref="RegistryKey.GetValueKind(string)"/>
    RegistryValueKind GetValueKind(string name);

    /// <inheritdoc cref="RegistryKey.GetValueNames"/>
    string[] GetValueNames();

    /// <inheritdoc cref="RegistryKey.SetValue(string, object, RegistryValueKind)"/>
    void SetValue(string name, object value, RegistryValueKind valueKind);

    /// <inheritdoc cref="RegistryKey.CreateSubKey(string)"/>
    bool TryCreateSubKey(string name, [NotNullWhen(true)] out IRegistryKey? registryKey);

    /// <inheritdoc cref="RegistryKey.OpenSubKey(string, RegistryKeyPermissionCheck)"/>
    bool TryOpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck, [NotNullWhen(true)] out IRegistryKey? registryKey);

    /// <inheritdoc cref="RegistryKey.OpenSubKey(string)"/>
    bool TryOpenSubKey(string name, [NotNullWhen(true)] out IRegistryKey? registryKey);
}

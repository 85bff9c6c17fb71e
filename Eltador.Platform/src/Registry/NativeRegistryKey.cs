using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;

namespace Eltador.Registry;

/// <summary>
/// An <see cref="IRegistryKey"/> over a <see cref="RegistryKey"/>. Disposing it closes the key; the root keys
/// stay open.
/// </summary>
[SupportedOSPlatform("windows")]
public class NativeRegistryKey : IRegistryKey
{
    private readonly RegistryKey _key;

    public NativeRegistryKey(RegistryKey key)
    {
        _key = key;
    }

    /// <inheritdoc />
    public IRegistryKey CreateSubKey(string subkey) => new NativeRegistryKey(_key.CreateSubKey(subkey));

    /// <inheritdoc />
    public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey) => _key.DeleteSubKeyTree(subkey, throwOnMissingSubKey);

    /// <inheritdoc />
    public void DeleteValue(string name) => _key.DeleteValue(name);

    /// <inheritdoc />
    public string GetPath() => _key.ToString();

    /// <inheritdoc />
    public string[] GetSubKeyNames() => _key.GetSubKeyNames();

    /// <inheritdoc />
    public object? GetValue(string name) => _key.GetValue(name);

    /// <inheritdoc />
    public RegistryValueKind GetValueKind(string name) => _key.GetValueKind(name);

    /// <inheritdoc />
    public string[] GetValueNames() => _key.GetValueNames();

    /// <inheritdoc />
    public void SetValue(string name, object value, RegistryValueKind valueKind) => _key.SetValue(name, value, valueKind);

    /// <inheritdoc />
    public bool TryCreateSubKey(string name, [NotNullWhen(true)] out IRegistryKey? registryKey)
    {
        return Wrap(_key.CreateSubKey(name), out registryKey);
    }

    /// <inheritdoc />
    public bool TryOpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck, [NotNullWhen(true)] out IRegistryKey? registryKey)
    {
        return Wrap(_key.OpenSubKey(name, permissionCheck), out registryKey);
    }

    /// <inheritdoc />
    public bool TryOpenSubKey(string name, [NotNullWhen(true)] out IRegistryKey? registryKey)
    {
        return Wrap(_key.OpenSubKey(name), out registryKey);
    }

    public void Dispose()
    {
        _key.Dispose();
    }

    /// <summary>
    /// RegistryKey returns null for a key that is missing or cannot be created; that becomes false.
    /// </summary>
    private static bool Wrap(RegistryKey? key, out IRegistryKey? registryKey)
    {
        registryKey = key == null ? null : new NativeRegistryKey(key);
        return key != null;
    }
}

using Eltador.Registry;
using Microsoft.Win32;
using Xunit;

namespace Eltador.Platform.Tests;

/// <summary>A fact that runs only on Windows; elsewhere it is reported as skipped.</summary>
public sealed class WindowsFactAttribute : FactAttribute
{
    public WindowsFactAttribute()
    {
        if (!OperatingSystem.IsWindows())
        {
            Skip = "Needs the Windows registry.";
        }
    }
}

public class RegistryTests
{
    [WindowsFact]
    public void CreatesWritesReadsAndDeletesAKey()
    {
        const string keyName = @"Software\Eltador.Platform.Tests";
        using var currentUser = new NativeRegistryProvider().GetCurrentUser();
        Assert.True(currentUser.TryCreateSubKey(keyName, out var key));
        using (key)
        {
            key.SetValue("Answer", 42, RegistryValueKind.DWord);
            Assert.Equal(42, key.GetValue("Answer"));
        }

        currentUser.DeleteSubKeyTree(keyName, true);
        Assert.False(currentUser.TryOpenSubKey(keyName, out _));
    }
}

using Xunit;
using static Eltador.CustomAssetEditor.Tests.WineLauncher;

namespace Eltador.Host.Tests;

/// <summary>
/// The standalone host started as a user starts it: the launcher's self-contained win-x64 build (037) under Wine, which
/// patches its export, starts the host over the renderer stand-in beside it and shows the renderer window; the window
/// closed as the user's close button would (close_dialog.exe, tests/Eltador.RendererHost.Tests) ends the program.
/// </summary>
public class LauncherUnderWineTests
{
    [Fact]
    public void Launcher_ShowsTheRendererWindow_AndEndsWithExitCodeZeroWhenItIsClosed()
    {
        var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        var prefix = Path.Combine(Path.GetTempPath(), "eltador-wine-standalone-host");
        var runUnderWine = Path.Combine(root, "Eltador.Proxy.Plugin/RendererHost/run-under-wine");
        var launcher = Path.Combine(root, "Eltador.HostLauncher/bin", configuration, "win-x64/Bin64/Eltador.HostLauncher.dll");
        Run(runUnderWine, prefix).WaitForExit(120_000);

        var started = DateTime.Now;
        using var host = Run(runUnderWine, prefix, "exec", launcher);
        // Closed as a user would once the window shows its world: after the host's log tells the renderer started and the
        // window has had time to load (closed before, the host takes it for a failed start and shows its error window).
        for (var i = 0; i < 120 && !host.HasExited && !Started(prefix, started); i++)
        {
            Thread.Sleep(1000);
        }
        Thread.Sleep(10_000);
        Assert.True(CloseWindowOf(host, prefix, "Eltador"), "The renderer window did not show.");
        Assert.True(host.WaitForExit(30_000));
        Assert.Equal(0, host.ExitCode);
    }

    private static bool Started(string prefix, DateTime since) =>
        Directory.GetDirectories(Path.Combine(prefix, "drive_c/users")).Select(user => Path.Combine(user, "Temp/Eltador"))
            .Where(Directory.Exists).SelectMany(logs => Directory.GetFiles(logs, "EltadorStandaloneHost_*.log"))
            .Any(log => File.GetLastWriteTime(log) >= since && File.ReadAllText(log).Contains("Eltador started"));
}

using System.Diagnostics;

namespace Eltador.CustomAssetEditor.Tests;

// A launcher run under Wine in a prefix of its own, and the user's close button on its window; Eltador.Host.Tests links
// this file too.

internal static class WineLauncher
{
    public static Process Run(string program, string prefix, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo(program) { Environment = { ["WINEPREFIX"] = prefix } };
        arguments.ToList().ForEach(startInfo.ArgumentList.Add);
        return Process.Start(startInfo)!;
    }

    /// <summary>
    /// Closes the window of <paramref name="title"/> as the user would (close_dialog.exe, tests/Eltador.RendererHost.Tests),
    /// waiting for it while <paramref name="program"/> runs; false when it did not show.
    /// </summary>
    public static bool CloseWindowOf(Process program, string prefix, string title)
    {
        for (var i = 0; i < 12 && !program.HasExited; i++)
        {
            using var closer = Run("wine", prefix, Path.Combine(AppContext.BaseDirectory, "close_dialog.exe"), title);
            closer.WaitForExit(30_000);
            if (closer.ExitCode == 0) return true;
        }

        return false;
    }
}

/*
 * Runs the custom asset editor's launcher under Wine as an end-to-end test. Each test first runs
 * the run-under-wine script on a shared prefix. It then starts the launcher's win-x64 build
 * through the same script and closes the window titled with the editor's localized title. Finally
 * it checks the exit code.
 */
using System.Diagnostics;
using Xunit;
using static Eltador.CustomAssetEditor.Tests.WineLauncher;

namespace Eltador.CustomAssetEditor.Tests;

/// <summary>
/// The editor started as a user starts it: the launcher's self-contained win-x64 build (054) under Wine, its main window
/// closed as the user's close button would (close_dialog.exe, tests/Eltador.RendererHost.Tests).
/// </summary>
public class LauncherUnderWineTests
{
    /// <summary>
    /// Five levels up from bin/&lt;configuration&gt;/&lt;framework&gt; in this test project gives
    /// the repository root.
    /// </summary>
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    /// <summary>
    /// Both tests share this Wine prefix under the temp directory.
    /// </summary>
    private static readonly string Prefix = Path.Combine(Path.GetTempPath(), "eltador-wine-custom-asset-editor");
    private static readonly string RunUnderWine = Path.Combine(Root, "Eltador.Proxy.Plugin/RendererHost/run-under-wine");

    [Fact]
    public void Launcher_WithCreateNew_ShowsTheMainWindowOverTheDefaultDirectories_AndEndsWhenItIsClosed()
    {
        // This is the current user's roaming AppData inside the prefix's drive_c.
        var settingsDirectory = Path.Combine(Prefix, "drive_c/users", Environment.UserName, "AppData/Roaming/Eltador/CustomAssetEditor");
        // The result of the 120-second wait is ignored, so a slow setup is not reported here.
        Run(RunUnderWine, Prefix).WaitForExit(120_000);
        // Removing the settings makes the editor create its default Projects and Output
        // directories, which the last assertion checks.
        if (Directory.Exists(settingsDirectory)) Directory.Delete(settingsDirectory, true);

        using var editor = StartLauncher("--createNew", "--language", "de-DE");

        Assert.True(CloseWindowOf(editor, Prefix, global::Eltador.ContentTooling.Localization.CustomAssetEditor.Title_Text), "The main window did not show.");
        Assert.True(editor.WaitForExit(30_000));
        Assert.Equal(0, editor.ExitCode);
        Assert.True(Directory.Exists(Path.Combine(settingsDirectory, "Projects")) && Directory.Exists(Path.Combine(settingsDirectory, "Output")));
    }

    [Fact]
    public void Launcher_WithABadAssetId_ShowsItsMessage_AndEndsWhenItIsClosed()
    {
        Run(RunUnderWine, Prefix).WaitForExit(120_000);

        using var editor = StartLauncher("--assetId", "notaguid");

        Assert.True(CloseWindowOf(editor, Prefix, global::Eltador.ContentTooling.Localization.CustomAssetEditor.Title_Text), "The message did not show.");
        Assert.True(editor.WaitForExit(30_000));
        // An asset id that does not parse must give exit code 1, not 0.
        Assert.Equal(1, editor.ExitCode);
    }

    private static Process StartLauncher(params string[] arguments)
    {
        // The parent folder of the base directory is the build configuration, for example Debug.
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        var launcher = Path.Combine(Root, "Eltador.CustomAssetEditorLauncher/bin", configuration, "win-x64/Bin64/Eltador.CustomAssetEditorLauncher.dll");
        // After "exec", the launcher's path and the caller's arguments follow, in order.
        return Run(RunUnderWine, Prefix, ["exec", launcher, .. arguments]);
    }
}

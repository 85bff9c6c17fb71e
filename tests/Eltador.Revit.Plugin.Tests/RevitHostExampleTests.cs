using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Eltador.Localization;
using Xunit;

namespace Eltador.Revit.Plugin.Tests;

/// <summary>
/// The plug-in in the Revit host example under Wine (its ribbon images need WPF): the example starts the plug-in, whose
/// late start launches the renderer host; it runs the ribbon command named and idles until its input ends. What the
/// renderer side does is seen in the windows it opens, found and closed as a user would (close_dialog.exe).
/// </summary>
public class RevitHostExampleTests
{
    private static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));

    /// <summary>
    /// Runs the example with the command; chooses <paramref name="file"/> in the file dialog that opens, if given; waits for
    /// each window in turn and closes it; waits until <paramref name="done"/>, then closes Revit. <paramref name="bin"/>
    /// goes first on its PATH.
    /// </summary>
    private static (List<string> Output, int ExitCode) RunExample(string command, string[] windows, string file = null, Func<List<string>, bool> done = null, string bin = null)
    {
        // A Wine prefix of these tests' own, so that the windows closed are the ones of this renderer host.
        string prefix = Path.Combine(Path.GetTempPath(), "eltador-wine-revit");
        var example = new ProcessStartInfo(Path.Combine(Repo, "Eltador.Proxy.Plugin/RendererHost/run-under-wine"))
        {
            ArgumentList = { "exec", Path.Combine(Repo, "stubs/RevitHostExample/bin/Debug/net10.0-windows/win-x64/RevitHostExample.dll") },
            RedirectStandardInput = true, RedirectStandardOutput = true, Environment = { ["WINEPREFIX"] = prefix },
        };
        if (bin != null) example.Environment["PATH"] = bin + ":" + example.Environment["PATH"];
        if (command != null) example.ArgumentList.Add(command);
        var output = new List<string>();
        using var revit = Process.Start(example)!;
        revit.OutputDataReceived += (_, e) => { lock (output) output.Add(e.Data); };
        revit.BeginOutputReadLine();
        try
        {
            foreach (string[] closing in (file != null ? [["", file]] : Array.Empty<string[]>()).Concat(windows.Select(w => new[] { w })))
            {
                var closer = Process.Start(new ProcessStartInfo("wine", [Path.Combine(AppContext.BaseDirectory, "close_dialog.exe"), .. closing])
                {
                    Environment = { ["WINEPREFIX"] = prefix, ["WINEDEBUG"] = "-all" },
                })!;
                // The closer waits ten seconds for its window: it is started again while the example is still starting.
                for (int attempt = 0; attempt < 6 && closer.WaitForExit(60_000) && closer.ExitCode != 0; attempt++)
                {
                    closer = Process.Start(closer.StartInfo)!;
                }
                Assert.True(closer.HasExited && closer.ExitCode == 0, $"{closing[0]} did not open");
            }
            SpinWait.SpinUntil(() => { lock (output) return done?.Invoke(output) ?? true; }, 60_000);
            revit.StandardInput.Close();
            Assert.True(revit.WaitForExit(60_000), "Revit did not close");
            revit.WaitForExit();
        }
        finally
        {
            // What is left of a failed run (Revit, its renderer host, a dialog) ends with the prefix's Wine server.
            Process.Start(new ProcessStartInfo("wineserver", "-k") { Environment = { ["WINEPREFIX"] = prefix } })!.WaitForExit();
        }
        return (output, revit.ExitCode);
    }

    [Fact]
    public void StartUp_BuildsTheRibbonAndTheLateStartStartsTheRendererHost()
    {
        // The renderer host's proxy plug-in greets the user with its first-steps window.
        var (output, exitCode) = RunExample(null, [Help.FirstSteps_Title]);

        Assert.Equal(0, exitCode);
        // Each button with its icon as installed with the plug-in (32x32; a file that fails to load gives a transparent 2x2 image).
        Assert.Equal(["Control: Start (32x32), PauseLiveUpdates (32x32), ResumeLiveUpdates (32x32)",
                      "Camera: ChooseCameraSync [ToggleCameraSync (32x32), ToggleLiveCamera (32x32)]", "Active Document: ActiveDocument, ActiveView",
                      "Tools: RevitTakeScreenshot (32x32), AssetLibraryBrowser (32x32), MaterialLibrary (32x32), MaterialEditor (32x32)",
                      "Manage Uploads: ShowUploadsManager (32x32)", "Sound: PlaceSoundsource [PlaceSoundsourceOnFace (32x32), PlaceSoundsourceOnActiveWorkplane (32x32)]",
                      "Settings: General Settings (32x32)", "Misc: OpenFeedback (32x32), OpenAbout (32x32), BuyEltador (32x32)", "User: OpenUserArea (32x32)"],
                     output.Where(l => l?.StartsWith("Eltador") == true && l.Contains(" / ")).Select(l => l[(l.IndexOf(" / ") + 3)..]));
        Assert.DoesNotContain(output, l => l?.Contains("Could not load image file") == true);
        Assert.Contains("OnShutdown: Succeeded", output);
    }

    [Fact]
    public void StartRenderer_StopsAtTheLicenceCheck()
    {
        // No licence passes: the licence error dialog opens on the renderer side, and the user closes it.
        var (output, exitCode) = RunExample("Start", [Licensing.LicenseWindow_Title]);

        Assert.Equal(0, exitCode);
        Assert.Contains("Start: Succeeded ", output);
        // The document's 3D view is the suggested one: Start stays offered for it.
        Assert.Contains(output, l => l?.StartsWith("Start: enabled") == true);
        Assert.Contains("OnShutdown: Succeeded", output);
    }

    [Theory]
    [InlineData("ToggleCameraSync", "Ribbon.Camera.CameraSync.Deactivate.HelpText")]
    [InlineData("ToggleLiveCamera", "Ribbon.Camera.LiveCamera.Deactivate.HelpText")]
    public void CameraToggles_AreSwitchedOnInTheRibbon(string command, string toolTipKey)
    {
        var (output, exitCode) = RunExample(command, []);

        Assert.Equal(0, exitCode);
        string toolTip = typeof(Localization.Revit).GetProperty(toolTipKey.Replace('.', '_'))!.GetValue(null)!.ToString();
        Assert.Contains($"{command}: enabled, {toolTip}", output);
    }

    [Theory]
    [InlineData("AssetLibraryBrowser", "Library_AccessError_Title", "Library_Title")]
    [InlineData("MaterialLibrary", "Library_AccessError_Title")]
    [InlineData("ShowUploadsManager", "Uploads")]
    [InlineData("General Settings", "GeneralSettings_Title")]
    [InlineData("OpenFeedback", "Feedback_Title")]
    [InlineData("OpenAbout", "About.Title: Revit")]
    [InlineData("OpenUserArea", "Account")]
    public void RendererCommands_OpenTheirWindowOnTheRendererSide(string command, params string[] windows)
    {
        // A window is named by its title's localization key, or by its title where that is not localized.
        string[] titles = windows.Select(w => typeof(Help).Assembly.GetTypes().Where(t => t.Namespace == "Eltador.Localization")
            .Select(t => t.GetProperty(w)).FirstOrDefault(p => p != null)?.GetValue(null)!.ToString() ?? w).ToArray();

        var (output, exitCode) = RunExample(command, titles);

        Assert.Equal(0, exitCode);
        Assert.Contains($"{command}: Succeeded ", output);
    }

    [Theory]
    [InlineData("PlaceSoundsourceOnFace", "(6, 0.5, 10)")]
    [InlineData("PlaceSoundsourceOnActiveWorkplane", "(6, 0.5, 8)")]
    public void PlaceSoundSource_PlacesTheFileChosenOnTheRendererSideWhereTheUserPicks(string command, string point)
    {
        // The sound file the user chooses in the file dialog that opens on the renderer side (Wine's drive Z: is the root).
        string sound = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Rain.wav");
        File.WriteAllText(sound, "");

        // Revit is closed once it has answered the renderer side's placement (done on its idle, like all the plug-in's work).
        var (output, exitCode) = RunExample(command, [], "Z:" + sound.Replace('/', '\\'), output =>
            output.Select(l => Regex.Match(l ?? "", @"in  \[(i\d+)\] Cad_SoundSourcePlacementStrategy_PlaceSoundSource")).FirstOrDefault(m => m.Success)
                is { } request && output.Any(l => l?.Contains($"out [{request.Groups[1].Value}] returns") == true));

        Assert.Equal(0, exitCode);
        Assert.Contains($"Sound source Z:{sound.Replace('/', '\\')} at {point}", output);
    }

    [Fact]
    public void Buy_HandsTheStoreAddressToTheSystem()
    {
        // The desktop's opener, found on the PATH as xdg-open is (Wine's browser hands addresses to it): it notes them.
        string bin = Directory.CreateTempSubdirectory().FullName, opened = Path.Combine(bin, "opened");
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opened}.new' && mv '{opened}.new' '{opened}'\n");
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        var (_, exitCode) = RunExample("BuyEltador", [], done: _ => File.Exists(opened), bin: bin);

        Assert.Equal(0, exitCode);
        Assert.StartsWith("https://vendor.example/en/pricing/", File.ReadAllText(opened));
    }
}

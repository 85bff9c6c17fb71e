using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Eltador.Sollavex.Plugin.Tests;

/// <summary>
/// The plug-in as Sollavex runs it: the host example (stubs/SollavexHostExample, a win-x64 program under Wine) constructs
/// EltadorSollavexPlugin with the host stand-in, which starts the proxy plug-in in the same process, lists the tools
/// through the registered callbacks and executes the one named; --close-windows closes each window that shows, as a
/// user would, after printing its title, WPF type and place.
/// </summary>
public class HostExampleTests
{
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    private static readonly Lazy<(int ExitCode, string Output)> PlainRun = new(() => Run(""));

    /// <summary>Runs the host example with the tool; <paramref name="bin"/> goes first on its PATH.</summary>
    private static (int ExitCode, string Output) Run(string tool, string bin = null)
    {
        var start = new ProcessStartInfo(Path.Combine(Root, "Eltador.Proxy.Plugin/RendererHost/run-under-wine"))
        {
            ArgumentList = { "exec", Path.Combine(Root, "stubs/SollavexHostExample/bin/Debug/net10.0-windows/win-x64/SollavexHostExample.dll"), tool, "--close-windows" },
            Environment = { ["WINEPREFIX"] = Path.Combine(Path.GetTempPath(), "eltador-wine-sollavex") },
            RedirectStandardOutput = true,
        };
        if (bin != null) start.Environment["PATH"] = bin + ":" + start.Environment["PATH"];
        using var process = Process.Start(start)!;
        string output = process.StandardOutput.ReadToEndAsync().WaitAsync(TimeSpan.FromSeconds(150)).GetAwaiter().GetResult();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    [Fact]
    public void Tools_and_modes_are_listed_as_registered()
    {
        string output = PlainRun.Value.Output;
        Assert.Contains("Eltador_RendererCommands \"Eltador Standard Commands Tool\" modes=1", output);
        Assert.Contains("Mode 1: index=1 type=1 \"CameraSync.Title\"", output);
        Assert.Contains("Eltador_AssetPlacementTool \"AssetLibrary.Title\" modes=1", output);
        Assert.Contains("Mode 1: index=1 type=2 \"\"", output);
        Assert.True(output.IndexOf("Eltador_MaterialLibraryDialog") < output.IndexOf("Eltador_UserArea"));
        Assert.Equal(10, output.Split("\nTool ").Length - 1);
    }

    [Fact]
    public void Opening_the_document_reads_its_view_list_and_stored_embedded_data()
    {
        // The document's saved view and its value stored under the Eltador views tag, read as the document opens.
        Assert.Contains("Document opened: view list read 1 time(s), embedded data values read 1", PlainRun.Value.Output);
    }

    [Fact]
    public void Buy_hands_the_store_page_to_the_system()
    {
        // The desktop's opener, found on the PATH as xdg-open is (Wine's browser hands addresses to it): it notes them.
        string bin = Directory.CreateTempSubdirectory().FullName, opened = Path.Combine(bin, "opened");
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opened}.new' && mv '{opened}.new' '{opened}'\n");
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        string output = Run("Eltador_BuyEltador", bin).Output;
        // Wine's browser may still be on its way to the opener when Sollavex has quit.
        System.Threading.SpinWait.SpinUntil(() => File.Exists(opened), 30_000);

        Assert.StartsWith("https://vendor.example/en/pricing/", File.ReadAllText(opened));
        Assert.DoesNotContain("Window shown: Shared.GenericError.Title", output);
    }

    [Fact]
    public void Shutdown_ends_the_plugin_and_the_host_process()
    {
        var (exitCode, output) = PlainRun.Value;
        Assert.Equal(0, exitCode);
        Assert.EndsWith("Shut down", output.TrimEnd());
    }

    [Fact]
    public void Start_runs_into_the_licence_check_which_refuses()
    {
        var (exitCode, output) = Run("Start.Title");
        Assert.Equal(0, exitCode);
        Assert.Contains("Window shown: LicenseWindow.Title", output);
        // No licence passes: no render queue is opened for the scene.
        Assert.Contains("Scene sent to 0 render queue(s)", output);
    }

    [Fact]
    public void Camera_sync_mode_turns_camera_sync_on()
    {
        string output = Run("CameraSync.Title").Output;
        Assert.Contains("Mode now: index=1 \"CameraSync.Title\" enabled=1 checked=1", output);
    }

    [Fact]
    public void Asset_tool_opens_the_asset_library()
    {
        string output = Run("Eltador_AssetPlacementTool").Output;
        Assert.Contains("Execute tool Eltador_AssetPlacementTool", output);
        Assert.Contains("Window shown: Library.Title", output);
    }

    [Theory]
    [InlineData("Eltador_MaterialLibraryDialog", "(MaterialLibraryWindow)")]
    [InlineData("Eltador_MaterialEditorDialog", "(MaterialEditorWindow)")]
    [InlineData("Eltador_UploadsManager", "(UploadsWindow)")]
    [InlineData("Eltador_GeneralSettings", "GeneralSettings.Title (GeneralSettingsWindow)")]
    [InlineData("Eltador_Feedback", "Feedback.Title (FeedbackWindow)")]
    [InlineData("Eltador_AboutEltador", "About.Title: Sollavex (AboutBox)")]
    [InlineData("Eltador_UserArea", "(AccountSettingsWindow)")]
    public void Standalone_tool_opens_its_window(string tool, string window)
    {
        var (exitCode, output) = Run(tool);
        Assert.Equal(0, exitCode);
        Assert.Contains($"Execute tool {tool}", output);
        // On screen, placed by Sollavex's main window; the plug-in's hot-key window is never shown.
        Assert.Matches(Regex.Escape(window) + @" at \d+,\d+", output);
        Assert.DoesNotContain("EltadorHotKeys", output);
    }
}

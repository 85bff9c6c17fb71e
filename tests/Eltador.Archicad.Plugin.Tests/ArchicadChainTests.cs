using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Eltador.Archicad.Plugin.UserInterface;
using Eltador.Bootstrapping;
using Xunit;

namespace Eltador.Archicad.Plugin.Tests;

/// <summary>The menu commands through the remote chain: each reaches the renderer host, where a window opens.</summary>
public partial class ArchicadPluginTests
{
    [DllImport("Archicad_Eltador_Wrapper")] private static extern void StandIn_SelectMenuItem(short menuId, int itemIndex);
    [DllImport("Archicad_Eltador_Wrapper")] private static extern IntPtr StandIn_GetMenuItemText(short res, int index);

    /// <summary>
    /// The desktop's opener, found on the renderer host's PATH as xdg-open is (Wine's browser hands addresses to it): it
    /// notes them in this file.
    /// </summary>
    private static readonly string Opened = PutOpenerOnPath();

    private static string PutOpenerOnPath()
    {
        string bin = Directory.CreateTempSubdirectory().FullName, opened = Path.Combine(bin, "opened");
        // The script writes to .new and then renames it, so a poll that sees the file never reads
        // a half-written address.
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opened}.new' && mv '{opened}.new' '{opened}'\n");
        // The opener must be executable to be found on PATH.
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Prepending puts this opener ahead of any system xdg-open for processes started
        // afterwards.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        return opened;
    }

    /// <summary>The user picks the menu item whose text holds the title: ArchiCAD calls the plug-in's menu callback.</summary>
    private static void SelectMenuItem(string title)
    {
        _ = Container.Value;
        // This scans menu resources 32501 to 32530 at item 1. A missing text is skipped, and no
        // match makes First throw.
        short id = Enumerable.Range(32501, 30).Select(i => (short)i)
            .First(i => Marshal.PtrToStringUni(StandIn_GetMenuItemText(i, 1))?.Contains(title) == true);
        StandIn_SelectMenuItem(id, 1);
    }

    /// <summary>The user's hand on the renderer host: closes the window of that title once it shows (close_dialog.exe).</summary>
    private static bool CloseWindow(string title)
    {
        // Exit code 0 from close_dialog.exe means it found and closed the window. WINEDEBUG=-all
        // silences Wine's debug output.
        var closer = Process.Start(new ProcessStartInfo("wine")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "close_dialog.exe"), title },
            Environment = { ["WINEDEBUG"] = "-all" },
        });
        Run(closer.WaitForExitAsync());
        return closer.ExitCode == 0;
    }

    [Fact]
    public void Jobs_StartStopsAtTheLicenceCheck()
    {
        lock (Container)
        {
            SelectMenuItem("Start");
            Assert.True(CloseWindow("LicenseWindow.Title"));
            var license = Container.Value.Resolve<ArchicadLicense>();
            // This polls in up to 400 rounds until the licence check withdraws the feature.
            for (int i = 0; i < 400 && license.LicenseState.IsFeatureStartEltadorAvailable; i++)
            {
                StandIn_ProcessEvents(10);
            }

            Assert.False(license.LicenseState.IsFeatureStartEltadorAvailable);
        }
    }

    [Theory]
    [InlineData("AssetLibrary", "Library.AccessError.Title", "Library.Title")]
    [InlineData("GeneralSettings", "GeneralSettings.Title")]
    [InlineData("Feedback", "Feedback.Title")]
    [InlineData("About", "About.Title: ArchiCad")]
    [InlineData("UserArea", "Account")]
    [InlineData("UploadManagement", "Uploads")]
    public void Jobs_CommandOpensItsWindowOnTheRendererSide(string item, params string[] windows)
    {
        lock (Container)
        {
            SelectMenuItem(item);
            // Windows are closed in the listed order; AssetLibrary shows its access error before
            // the library. The window title is the failure message.
            Assert.All(windows, window => Assert.True(CloseWindow(window), window));
        }
    }

    [Fact]
    public void Jobs_BuyHandsTheStorePageToTheSystem()
    {
        lock (Container)
        {
            SelectMenuItem("BuyEltador");
            // This polls in up to 3000 rounds for the opener's file. The rename means it appears
            // complete.
            for (int i = 0; i < 3000 && !File.Exists(Opened); i++)
            {
                StandIn_ProcessEvents(10);
            }

            Assert.StartsWith("https://vendor.example/en/pricing/", File.ReadAllText(Opened));
        }
    }

    /// <summary>ArchiCAD quits (the host example, after About): the plug-in's shutdown callback ends the renderer host.</summary>
    [Fact]
    public void Jobs_ShutdownEndsTheRendererHost()
    {
        // A prefix of its own tells this renderer host apart from the one the other tests use.
        string prefix = WinePrefix + "-example";
        // AppContext.BaseDirectory is bin/<configuration>/<framework>/, so bin/Debug/net10.0/
        // gives "Debug".
        string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        var example = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/ArchicadHostExample/bin", configuration, "net10.0/ArchicadHostExample.dll")), "About", "3" },
            Environment = { ["WINEPREFIX"] = prefix },
            RedirectStandardOutput = true,
        });
        // Draining stdout keeps the example from blocking on a full pipe.
        _ = example.StandardOutput.ReadToEndAsync();
        // The wait also ends if the example exits without starting the host.
        WaitFor(() => RendererHostRuns(prefix) || example.HasExited, 60);
        Assert.True(RendererHostRuns(prefix));

        example.WaitForExit();
        WaitFor(() => !RendererHostRuns(prefix), 30);
        Assert.Equal(0, example.ExitCode);
        Assert.False(RendererHostRuns(prefix));

        // environ entries end in NUL, so "WINEPREFIX=" + prefix + "\0" matches this prefix exactly
        // and not a longer one. Processes that end mid-read or are not readable count as not
        // matching.
        static bool RendererHostRuns(string prefix) => Directory.GetDirectories("/proc").Any(process =>
        {
            try
            {
                return File.ReadAllText(Path.Combine(process, "cmdline")).Contains("Eltador.RendererHost.exe")
                    && File.ReadAllText(Path.Combine(process, "environ")).Contains("WINEPREFIX=" + prefix + "\0");
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        });
    }
}

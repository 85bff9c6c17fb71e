using System.Diagnostics;
using Xunit;

namespace Eltador.Standalone.ErrorHandler.Tests;

/// <summary>
/// The error handler program as the renderer starts it (<see cref="Program.Main"/>: error state, GPU mode, GPU name), its
/// self-contained win-x64 build run under Wine with the Windows build of the renderer stand-in. Its dialogs are closed
/// as a user would with close_dialog.exe (the error dialog left without a choice means close).
/// </summary>
public class ErrorHandlerProgramTests
{
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    private static readonly string Prefix = Path.Combine(Path.GetTempPath(), "eltador-wine-error-handler");

    // The Wine prefix is prepared (run-under-wine without a program) before any program or closer runs in it.
    static ErrorHandlerProgramTests() => Start("").WaitForExit();

    private static Process Start(params string[] args)
    {
        var start = new ProcessStartInfo(Path.Combine(Root, "Eltador.Proxy.Plugin/RendererHost/run-under-wine"))
        {
            // Its own Wine prefix, so that the dialogs closed below are this program's; no debugger on an unhandled exception.
            Environment = { ["WINEPREFIX"] = Prefix, ["WINEDLLOVERRIDES"] = "mshtml=;winedbg.exe=d" },
        };
        if (args is not [""]) start.ArgumentList.Add(Path.Combine(Root, "Eltador.Standalone.ErrorHandler/bin/Debug/win-x64/Bin64/Eltador.Standalone.ErrorHandler.dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        return Process.Start(start);
    }

    private static async Task<int> ExitCode(Process process)
    {
        await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(120));
        return process.ExitCode;
    }

    private static void Close(string title)
    {
        var closer = Process.Start(new ProcessStartInfo("wine")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "close_dialog.exe"), title },
            Environment = { ["WINEPREFIX"] = Prefix, ["WINEDEBUG"] = "-all" },
        });
        closer.WaitForExit();
        Assert.Equal(0, closer.ExitCode);
    }

    [Fact]
    public async Task NoErrorStateKeepsTheRendererRunning()
    {
        Assert.Equal(0, await ExitCode(Start("0", "2", "GPU 0")));
    }

    [Fact]
    public async Task ARendererErrorLeftWithoutChoiceClosesTheRendererAfterTheFeedbackWindow()
    {
        var process = Start("-3", "2", "GPU 0");
        Close("Renderer error");
        Close(Localization.Feedback.Feedback_Title);
        Assert.Equal(1, await ExitCode(process));
    }

    [Fact]
    public async Task AMissingArgumentEndsWithTheUnhandledExceptionBeforeAnyDialog()
    {
        // 0xE0434352, the code of an unhandled .NET exception, of which the process status keeps the low byte.
        Assert.Equal(0x52, await ExitCode(Start("-3", "2")));
    }
}

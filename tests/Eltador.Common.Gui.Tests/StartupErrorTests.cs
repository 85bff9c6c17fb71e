using System.IO;
using Eltador.Gui.Renderer;
using Eltador.License;
using Xunit;

namespace Eltador.Common.Gui.Tests;

/// <summary>
/// The start failure shown to the user: leaving the licence dialog is no failure, refused folder access has its own dialog.
/// </summary>
public class StartupErrorTests
{
    [Fact]
    public void LeavingTheLicenceDialogShowsNothing()
    {
        // Any call to the dispatcher counts, because leaving the licence dialog must not touch the
        // UI at all.
        var uiCalls = 0;
        var dispatcher = Fake.Of<IEltadorUiDispatcher>((_, _) =>
        {
            uiCalls++;
            return null;
        });
        var levels = new List<LogLevel>();
        var logger = Fake.Of<ILogger>((m, a) =>
        {
            if (m.Name == nameof(ILogger.Log))
            {
                levels.Add((LogLevel)a[0]);
            }
            return null;
        });

        new StartupErrorHandler(null, null, null, dispatcher, null, null, logger).HandleStartupException(new LicenseDialogQuitException());

        Assert.Equal(0, uiCalls);
        // One log entry, at Information and not as an error.
        Assert.Equal([LogLevel.Information], levels);
    }

    [Fact]
    public void RefusedAccessIsFoundInInnerAndAggregatedFailures()
    {
        Assert.True(StartupErrorHandler.IsFolderAccessError(new UnauthorizedAccessException()));
        // The search follows inner exceptions and every exception inside an AggregateException.
        Assert.True(StartupErrorHandler.IsFolderAccessError(new InvalidOperationException("start", new AggregateException(new IOException(), new UnauthorizedAccessException()))));
        // Any other IO failure is not an access error.
        Assert.False(StartupErrorHandler.IsFolderAccessError(new AggregateException(new IOException("disk full"))));
    }
}

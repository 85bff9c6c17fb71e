using Eltador.Logging;
using Eltador.Threading;

namespace Eltador.Tests;

public class PluginLoggingTests
{
    /// <summary>
    /// Returning true drops an exception, so only messages carrying the marker reach the log.
    /// </summary>
    private sealed class KeepOnly(string marker) : IGlobalEventsFilter
    {
        public bool FilterFirstChanceException(Exception exception, System.Diagnostics.StackTrace stackTrace) =>
            !exception.Message.Contains(marker);
    }

    [Fact]
    public void PluginStartupLogsSystemVersionAndFirstChanceExceptionsToFile()
    {
        // Same path the factory is given, so the "Logging to" line below can be matched exactly.
        var path = Path.Combine(Path.GetTempPath(), FileLoggingOptions.GetDefaultFileName("EltadorTestPlugin"));
        var factory = new Log4NetLoggerFactory("EltadorTestPlugin", null, new FileLoggingOptions(LoggingPatterns.LongDate, path));
        factory.GlobalLogLevel = LogLevel.Debug;
        var logger = factory.CreateLogger<PluginLoggingTests>();

        EltadorPluginBase.LogSystemInformation(logger);
        EltadorPluginBase.LogVersionInformation(new HostEnvironment(new ImmediateDispatcher()), logger);
        // A fresh Guid, so first-chance exceptions thrown elsewhere in the process lack it and are
        // dropped by KeepOnly.
        var marker = Guid.NewGuid().ToString();
        EltadorPluginBase.BindToGlobalEvents(logger, new KeepOnly(marker));
        try { throw new InvalidOperationException(marker); } catch (InvalidOperationException) { }
        try { throw new InvalidOperationException("filtered out"); } catch (InvalidOperationException) { }
        // Even an empty scope writes its end message with the elapsed milliseconds matched below.
        using (logger.BeginScope("Export", "Export done")) { }

        string log;
        // ReadWrite sharing lets the file be read while the logger may still hold it open for
        // writing.
        using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            log = reader.ReadToEnd();
        File.Delete(path);

        Assert.Contains($"Logging to \"{path}\"", log);
        Assert.Contains("| INFO | OS: ", log);
        Assert.Contains("CAD Version: TestCad 27 (build 4711)", log);
        Assert.Contains("Semantic CAD Version: 27.1.0", log);
        Assert.Contains($"| DEBUG | First Chance Exception System.InvalidOperationException: {marker}", log);
        Assert.DoesNotContain("filtered out", log);
        Assert.Matches(@"Export done - elapsed: \d+ms", log);
    }
}

/*
 * Sets up log4net so that one named logger acts as the application root: its appenders are
 * replaced by a console and/or file appender, and each logger handed out by CreateLogger is
 * reparented to it so its messages reach those appenders. Loggers are wrapped in the application's
 * ILogger, whose six levels map one-to-one onto log4net levels. GlobalLogLevel reads the root's
 * level and writes a level to every logger currently in the repository.
 */
namespace Eltador.Logging;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.Reflection;
using System.Text;
using ILogger = Eltador.ILogger;
using ILoggerFactory = Eltador.ILoggerFactory;

public class Log4NetLoggerFactory : ILoggerFactory
{
    public LogLevel GlobalLogLevel
    {
        // Throws ArgumentOutOfRangeException if the root's level is anything other than the six
        // mapped levels.
        get => ConvertLogLevel(((Logger) _rootLogger.Logger).Level);
        set
        {
            _rootLogger.Info($"GlobalLogLevel changed to {value}");
            var level = ConvertLogLevel(value);
            var repository = ((Hierarchy) LogManager.GetRepository());
            // Only loggers that exist now receive the level; later ones start with no level of
            // their own and, as log4net does, inherit the effective level of their parent, the
            // root set here.
            var loggers = repository.GetCurrentLoggers().OfType<Logger>();
            foreach (var logger in loggers)
            {
                logger.Level = level;
            }
            repository.RaiseConfigurationChanged(EventArgs.Empty);
        }
    }

    public static Log4NetLoggerFactory CreateDefault(string name)
    {
        bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        bool isMac = Environment.OSVersion.Platform == PlatformID.Unix;
        // Console output is wanted in .NET Core debug builds, in non-Core debug builds on Mac, and
        // in non-Core builds on Windows when a console window exists; .NET Core release builds
        // never get it.
        bool consoleWanted = (BuildMode.IsNetCore && BuildMode.IsDebug) || (!BuildMode.IsNetCore && isMac && BuildMode.IsDebug) || (!BuildMode.IsNetCore && isWindows && ConsoleConfigurationMethods.HasConsoleWindow());
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        // A null entry assembly counts as not suppressed.
        bool consoleSuppressed = entryAssembly?.GetCustomAttribute<SuppressConsoleLoggingAttribute>() != null;
        var consoleLogger = consoleWanted && !consoleSuppressed
            ? new ConsoleLoggingOptions(LoggingPatterns.ShortDate)
            : null;
        var fileLogger = FileLoggingOptions.GetDefault(name);
        return new Log4NetLoggerFactory(name, consoleLogger, fileLogger);
    }

    // 1. Create root logger and append to root logger
    // 2. On new logger request, set parent of new logger to root logger
    public Log4NetLoggerFactory(string rootLoggerName, ConsoleLoggingOptions consoleLogging, FileLoggingOptions fileLogging)
    {
        _rootLogger = LogManager.GetLogger(rootLoggerName);
        var root = (Logger) _rootLogger.Logger;
        // Clearing first means building a second factory with the same root name replaces the
        // appenders instead of doubling every message.
        root.RemoveAllAppenders();

        if (consoleLogging != null)
        {
            var appender = new ConsoleAppender
            {
                Layout = new PatternLayout(consoleLogging.Pattern),
            };
            // Appender settings take effect only after ActivateOptions.
            appender.ActivateOptions();
            root.AddAppender(appender);
        }

        if (fileLogging != null)
        {
            // AppendToFile false truncates an existing file of the same path instead of adding to
            // it.
            var appender = new FileAppender
            {
                File = fileLogging.FilePath,
                Layout = new PatternLayout(fileLogging.Pattern),
                AppendToFile = false,
                Encoding = Encoding.UTF8,
            };
            appender.ActivateOptions();
            root.AddAppender(appender);
        }
        // Trace is never written by default; raising detail needs GlobalLogLevel.
        root.Level = BuildMode.IsDebug ? Level.Debug : Level.Info;

        var hierarchy = (Hierarchy) LogManager.GetRepository();
        // Marks the repository as set up in code, then notifies configuration listeners.
        hierarchy.Configured = true;
        hierarchy.RaiseConfigurationChanged(EventArgs.Empty);

        if (fileLogging != null)
            _rootLogger.Info("Logging to \"" + fileLogging.FilePath + "\"");
        _rootLogger.Info($"GlobalLogLevel initialized to {ConvertLogLevel(root.Level)}");
    }

    public ILogger CreateLogger(string name)
    {
        var logger = LogManager.GetLogger(name);
        var loggerCore = (Logger) logger.Logger;
        var rootLoggerCore = (Logger) _rootLogger.Logger;
        // Asking for the root's own name returns the root itself, which must not become its own
        // parent.
        if (rootLoggerCore != loggerCore)
        {
            // This overrides the parent log4net would pick from the dotted name, so every logger
            // routes to the root's appenders.
            loggerCore.Parent = rootLoggerCore;
        }
        return new WrappedLogger(logger);
    }

    private static Level ConvertLogLevel(LogLevel level)
    {
        switch (level)
        {
            case LogLevel.Trace:
                return Level.Trace;
            case LogLevel.Debug:
                return Level.Debug;
            case LogLevel.Info:
                return Level.Info;
            case LogLevel.Warn:
                return Level.Warn;
            case LogLevel.Error:
                return Level.Error;
            case LogLevel.Critical:
                return Level.Critical;
            default:
                throw new ArgumentOutOfRangeException(nameof(level), level, null);
        }
    }

    private static LogLevel ConvertLogLevel(Level level)
    {
        switch (level)
        {
            // log4net levels are objects, not constants, so each case compares with a guard.
            case var _ when level == Level.Trace:
                return LogLevel.Trace;
            case var _ when level == Level.Debug:
                return LogLevel.Debug;
            case var _ when level == Level.Info:
                return LogLevel.Info;
            case var _ when level == Level.Warn:
                return LogLevel.Warn;
            case var _ when level == Level.Error:
                return LogLevel.Error;
            case var _ when level == Level.Critical:
                return LogLevel.Critical;
            default:
                throw new ArgumentOutOfRangeException(nameof(level));
        }
    }

    readonly ILog _rootLogger;

    /// <summary>
    /// Adapts a log4net ILog to the application's ILogger.
    /// </summary>
    class WrappedLogger : ILogger
    {
        public WrappedLogger(ILog logger) => m_logger = logger;

        public void Log(LogLevel level, string text)
        {
            switch (level)
            {
                case LogLevel.Trace:
                    // ILog has no Trace method, so the core logger is called directly, with
                    // LogImpl as the boundary type log4net uses for caller location.
                    m_logger.Logger.Log(typeof(log4net.Core.LogImpl), Level.Trace, text, null);
                    break;
                case LogLevel.Debug:
                    m_logger.Debug(text);
                    break;
                case LogLevel.Info:
                    m_logger.Info(text);
                    break;
                case LogLevel.Warn:
                    m_logger.Warn(text);
                    break;
                case LogLevel.Error:
                    m_logger.Error(text);
                    break;
                case LogLevel.Critical:
                    m_logger.Fatal(text);
                    break;
                default:
                    // Unknown level values are logged as errors rather than dropped.
                    m_logger.Error(text);
                    break;
            }
        }

        public IDisposable BeginScope(string textBegin, string textEnd)
        {
            // BeginScope("Loading", "Loaded") writes "Loading" now and "Loaded - elapsed: 120ms"
            // when the scope is disposed; an empty string skips either message.
            if (!string.IsNullOrEmpty(textBegin))
                m_logger.Info(textBegin);
            return new DisposableScope(m_logger, textEnd);
        }

        public bool IsEnabled(LogLevel level)
        {
            var logger = (Logger) m_logger.Logger;
            // Unlike Log, this throws for a level value outside the six mapped ones.
            return logger.IsEnabledFor(ConvertLogLevel(level));
        }
        private readonly ILog m_logger;

        /// <summary>
        /// Times a scope from construction until Dispose and logs the end text with the elapsed
        /// milliseconds.
        /// </summary>
        class DisposableScope : Disposable
        {
            public DisposableScope(ILog logger, string text)
            {
                _logger = logger;
                _text = text;
                _stopwatch.Start();
            }

            protected override void Dispose(bool disposing)
            {
                _stopwatch.Stop();

                if (!string.IsNullOrEmpty(_text))
                    _logger.Info(_text + " - elapsed: " + _stopwatch.ElapsedMilliseconds + "ms");
            }

            readonly ILog _logger;
            readonly string _text;
            readonly System.Diagnostics.Stopwatch _stopwatch = new();
        }
    }
}

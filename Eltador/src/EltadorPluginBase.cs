/*
 * Writes start-up diagnostics for the plugin and hooks process-wide events so they reach a logger.
 * Two methods log runtime, operating system and version details. A third subscribes logging
 * handlers to application-domain events and to the task scheduler's unobserved-exception event.
 * The methods share no state and can be called in any order. Each handler captures the given
 * logger and the optional filter in a closure, so calling BindToGlobalEvents twice adds a second
 * set of handlers and every event is logged twice.
 */
using System.Reflection;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Logging;
using GlmSharp;
using Newtonsoft.Json;
using SkiaSharp;

namespace Eltador;

public static class EltadorPluginBase
{
    /// <summary>
    /// Reads only RuntimeInformation, so the four lines describe the current process and machine,
    /// not the CAD host's configuration.
    /// </summary>
    public static void LogSystemInformation(ILogger logger)
    {
        logger.LogInformation("OS: " + RuntimeInformation.OSDescription);
        logger.LogInformation($"OS Arch: {RuntimeInformation.OSArchitecture}");
        logger.LogInformation("Framework: " + RuntimeInformation.FrameworkDescription);
        logger.LogInformation($"Process Arch: {RuntimeInformation.ProcessArchitecture}");
    }

    public static void LogVersionInformation(ICadEnvironment cadEnvironment, ILogger logger)
    {
        logger.LogInformation("CAD Version: " + cadEnvironment.CadVersionInformation.ToInformationalString());
        logger.LogInformation("Semantic CAD Version: " + cadEnvironment.CadVersionInformation.ToSemanticString());

        // These are the attributes of the assembly that contains this class, not of the calling or
        // host assembly; ToArray lets both scans below reuse one list.
        var customAttributes = typeof(EltadorPluginBase).Assembly.GetCustomAttributes().ToArray();
        var eltadorAssemblyFileVersion = customAttributes
            .OfType<System.Reflection.AssemblyFileVersionAttribute>()
            .FirstOrDefault();
        var eltadorAssemblyInformationalVersion = customAttributes
            .OfType<System.Reflection.AssemblyInformationalVersionAttribute>()
            .FirstOrDefault();

        // A missing attribute produces a warning instead of an exception, so version logging does
        // not interrupt start-up.
        if (eltadorAssemblyFileVersion != null)
        {
            logger.LogInformation("Eltador Plugin Version: " + eltadorAssemblyFileVersion.Version);
        }
        else
        {
            logger.LogWarning("Eltador plugin version was not found under attribute AssemblyFileVersionAttribute.");
        }

        if (eltadorAssemblyInformationalVersion != null)
        {
            logger.LogInformation("Eltador Product Version: " + eltadorAssemblyInformationalVersion.InformationalVersion);
        }
        else
        {
            logger.LogWarning("Eltador product version was not found under attribute AssemblyInformationalVersionAttribute.");
        }
    }

    public static void BindToGlobalEvents(ILogger logger, IGlobalEventsFilter? globalEventsFilter = null)
    {
        // Fires for every exception when it is thrown, before any catch runs, so exceptions that
        // are later handled are also logged at debug level.
        AppDomain.CurrentDomain.FirstChanceException += (_, args) =>
        {
            // Taken inside the handler so the filter and the log both get the call stack of the
            // throwing thread.
            var stackTrace = new System.Diagnostics.StackTrace();

            // The caller's filter decides first and returning true suppresses the entry; with no
            // filter the null-conditional yields null, which is not true, so logging continues.
            if (globalEventsFilter?.FilterFirstChanceException(args.Exception, stackTrace) == true)
            {
                return;
            }

            // File-not-found exceptions whose file name contains XmlSerializers are dropped
            // without logging.
            if (args.Exception is FileNotFoundException fileNotFoundException && fileNotFoundException.FileName?.Contains("XmlSerializers") == true)
            {
                return;
            }

            // Cancellations are logged without the captured stack trace to keep those entries
            // short.
            if (args.Exception is OperationCanceledException)
            {
                logger.LogDebug($"First Chance Exception {args.Exception}");
            }
            else
            {
                logger.LogDebug($"First Chance Exception {args.Exception}\n" +
                                $"   -- End Of Exception. StackTrace --\n{stackTrace}");
            }
        };

        AppDomain.CurrentDomain.ProcessExit += (_, _) => { logger.LogInformation("Process Exit"); };

        AppDomain.CurrentDomain.AssemblyLoad += (_, args) =>
        {
            logger.LogDebug("Assembly Load: " + args.LoadedAssembly.FullName);
        };
        // Only records the request; returning null means this handler supplies no assembly, so
        // resolution continues or fails as it would without it.
        AppDomain.CurrentDomain.AssemblyResolve += (_, args) =>
        {
            logger.LogDebug("Resolve assembly " + args.Name + (args.RequestingAssembly == null
                ? string.Empty
                : " for " + args.RequestingAssembly.FullName));

            return null;
        };

        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            logger.LogError($"Unhandled Exception (IsTerminating: {args.IsTerminating}): {args.ExceptionObject}");
        };

        // The handler logs the exception but does not call SetObserved.
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            logger.LogError("Unobserved Task Exception: " + args.Exception);
        };
    }
}

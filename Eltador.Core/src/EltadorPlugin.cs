/*
 * Sets up process-wide plumbing for the plugin. It creates file loggers under a company directory
 * in the temp path. BindToGlobalEvents attaches logging handlers to AppDomain and TaskScheduler
 * events, and GetImportance decides how much of each first-chance exception gets logged.
 * OpenConsole and CloseConsole are debug-only. Shutdown raises a static flag, notifies
 * ShuttingDown subscribers, then exits the application state, stops the instance and disposes the
 * container, in that order.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Eltador.EltadorSettings;
using Eltador.IO;
using Eltador.Logging;
using Eltador.RendererApi;
using Unity;

namespace Eltador
{
    public static class EltadorPlugin
    {
        /// <summary>
        /// Set at the start of Shutdown, before any handler runs, and never reset in this class.
        /// </summary>
        public static bool HasShutdownStarted { get; private set; }

        /// <summary>
        /// The log directory is derived from the system temp path, so log files land under a
        /// per-company temp folder.
        /// </summary>
        private static string GetLoggingPath()
        {
            return CompanyDirectoryProvider.Instance.GetCompanyDirectory(FileSystem.TempPath.GetTempPath());
        }

        /// <summary>
        /// The file name comes from FileLoggingOptions.GetDefaultFileName(name), so factories
        /// created with different names write to different files in the same directory.
        /// </summary>
        public static Log4NetLoggerFactory CreateLoggerFactory(string name)
        {
            return new Log4NetLoggerFactory(name, null, new FileLoggingOptions(LoggingPatterns.LongDate, System.IO.Path.Combine(GetLoggingPath(), FileLoggingOptions.GetDefaultFileName(name))));
        }

        /// <summary>
        /// Ignore writes nothing. Short logs only the exception text. Normal also appends the stack
        /// of the thread running the handler.
        /// </summary>
        private enum ExceptionImportance
        {
            Ignore,
            Short,
            Normal
        }

        /// <summary>
        /// The flag is per thread. Logging or classification can itself throw, which raises another
        /// first-chance exception on the same thread, and without this guard the handler would
        /// recurse. Exceptions on other threads are still handled.
        /// </summary>
        [ThreadStatic]
        private static bool _insideFirstChanceExceptionHandler;

        public static void BindToGlobalEvents(ILogger logger)
        {
            // Each call adds another set of handlers, so calling this twice logs every event
            // twice. The handlers capture the logger passed in.
            AppDomain.CurrentDomain.FirstChanceException += (sender, args) =>
                                                            {
                                                                if (_insideFirstChanceExceptionHandler)
                                                                {
                                                                    return;
                                                                }

                                                                _insideFirstChanceExceptionHandler = true;

                                                                try
                                                                {
                                                                    switch (GetImportance(args.Exception))
                                                                    {
                                                                        case ExceptionImportance.Short:
                                                                            logger.LogDebug($"First Chance Exception {args.Exception}");
                                                                            break;
                                                                        case ExceptionImportance.Normal:
                                                                            // The stack trace is taken inside the handler, which
                                                                            // runs on the thread that raised the exception.
                                                                            logger.LogDebug($"First Chance Exception {args.Exception} at {new System.Diagnostics.StackTrace()}");
                                                                            break;
                                                                        case ExceptionImportance.Ignore:
                                                                            break;
                                                                        default:
                                                                            // This cannot be reached while ExceptionImportance
                                                                            // has only its three values.
                                                                            throw new ArgumentOutOfRangeException();
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    // The failure is swallowed after logging just the
                                                                    // two type names, so an exception inside the handler
                                                                    // never escapes into the code that threw the
                                                                    // original one.
                                                                    logger.LogError($"Handling FirstChanceException of type {args.Exception.GetType().FullName} threw exception of type {ex.GetType().FullName}.");
                                                                }
                                                                finally
                                                                {
                                                                    // Clearing the flag in finally means the next
                                                                    // exception on this thread is handled even if this
                                                                    // one failed.
                                                                    _insideFirstChanceExceptionHandler = false;
                                                                }
                                                            };

            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
                                                   {
                                                       logger.LogInformation("Process Exit");
                                                   };

            AppDomain.CurrentDomain.AssemblyLoad += (sender, args) =>
                                                    {
                                                        logger.LogDebug("Assembly Load: " + args.LoadedAssembly.FullName);
                                                    };

            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                                                          {
                                                              // IsTerminating tells whether the runtime will end
                                                              // the process after this event.
                                                              logger.LogError($"Unhandled Exception (IsTerminating: {args.IsTerminating}): {args.ExceptionObject}");
                                                          };

            TaskScheduler.UnobservedTaskException += (sender, args) =>
                                                     {
                                                         logger.LogError("Unobserved Task Exception: " + args.Exception);
                                                     };
        }

        /// <summary>
        /// Rules apply in order: the type switch first, where the first matching case wins, then
        /// checks on method name and source, then a text filter for scripting-related exceptions,
        /// then recursion into the inner exception, and finally Normal. For example, an exception
        /// wrapping an OperationCanceledException misses every earlier rule (unless its own text
        /// matches the filter), so it recurses and returns Ignore.
        /// </summary>
        private static ExceptionImportance GetImportance(Exception ex)
        {
            switch (ex)
            {
                // A FileNotFoundException whose file name contains one of these fragments is
                // ignored. Any other, including one with a null FileName, is Short.
                case System.IO.FileNotFoundException fileNotFound:
                {
                    if (fileNotFound.FileName != null &&
                        (fileNotFound.FileName.Contains("IFCExportSettings") ||
                         fileNotFound.FileName.Contains("IFCExporterUIWindowSettings")))
                    {
                         return ExceptionImportance.Ignore;
                    }

                    // The null-conditional with "?? false" treats a null FileName as no match, so
                    // it reaches the Short result.
                    if (fileNotFound.FileName?.Contains("XmlSerializers") ?? false)
                    {
                        return ExceptionImportance.Ignore;
                    }

                    return ExceptionImportance.Short;
                }

                case System.IO.FileLoadException fileLoadException:
                {
                    if (fileLoadException.FileName?.Contains("ManagedMC3") ?? false)
                    {
                        return ExceptionImportance.Ignore;
                    }

                    return ExceptionImportance.Short;
                }

                // Only a NullReferenceException thrown by this one method of this one declaring
                // type is shortened. Other null references fall through to the checks after the
                // switch.
                case NullReferenceException nullReferenceException when ex.TargetSite?.Name == "c966ffd1000e2b43c36a489e24f148aa8" && ex.TargetSite?.DeclaringType?.FullName == "LogicNP.CryptoLicensing.UsageReport":
                {
                    return ExceptionImportance.Short;
                }

                //cad docker sometimes access other apps. it doesn't work but we don't care. The exceptions are shown when the settings window is opened
                case NotSupportedException notSupportedException when ex.TargetSite?.Name == "get_Location" && ex.TargetSite?.DeclaringType?.FullName == "System.Reflection.Emit.InternalAssemblyBuilder":
                // This matches every OperationCanceledException, which includes
                // TaskCanceledException because it derives from it.
                case OperationCanceledException _:
                case System.Reflection.TargetException targetException when targetException.TargetSite?.Name == "CheckConsistency":
                case System.ComponentModel.Win32Exception win32Exception when ex.TargetSite?.Name == "GetWindowText":
                {
                     return ExceptionImportance.Ignore;
                }

                // Only format errors raised by the base64 decoding methods are shortened. Other
                // FormatExceptions fall through.
                case FormatException formatException when formatException.TargetSite?.Name == "FromBase64_Decode" || formatException.TargetSite?.Name == "FromBase64CharPtr":
                {
                    return ExceptionImportance.Short;
                }

                // Returning here for a null exception keeps the property reads after the switch
                // from dereferencing null.
                case null:
                {
                    return ExceptionImportance.Normal;
                }
            }

            // Matched by method name and Source string rather than by type.
            if (ex.TargetSite?.Name == "cdc51fa305137558f5effc99f853f94d0" && ex.Source == "LogicNP.CryptoLicensing")
            {
                return ExceptionImportance.Ignore;
            }

            // The type is matched by its full name string, and targetType is read through
            // reflection. If the field does not exist, the null-conditional yields null and the
            // result is Normal.
            if (ex.GetType().FullName == "System.Xml.Serialization.CodeGeneratorConversionException")
            {
                Type targetType = (Type)ex.GetType().GetField("targetType", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)?.GetValue(ex);

                if (targetType?.Name == "XmlSerializableColor")
                {
                    //this happes for all the different TypedValues because of type similarities
                    return ExceptionImportance.Ignore;
                }

                return ExceptionImportance.Normal;
            }

            // The "Python" and "Microsoft.Scripting" checks are case-sensitive, while the other
            // two lower-case the text first. A match in any of the six texts is enough to ignore
            // the exception.
            if ((ex.GetType().FullName?.Contains("Python") ?? false) ||
                (ex.StackTrace?.Contains("Python") ?? false) ||
                (ex.Source?.ToLowerInvariant().Contains("pyrevit") ?? false) ||
                (ex.Message?.ToLowerInvariant().Contains("pyrevit") ?? false) ||
                (ex.StackTrace?.Contains("Microsoft.Scripting") ?? false) ||
                (ex.Message?.Contains("Microsoft.Scripting") ?? false))
            {
                return ExceptionImportance.Ignore;
            }

            // The recursion ends at the innermost exception, and only the first rule that matches
            // along the chain counts.
            if (ex.InnerException != null)
            {
                return GetImportance(ex.InnerException);
            }

            return ExceptionImportance.Normal;
        }

        //avoid the console console getting open only because an assembly is loaded
        [System.Diagnostics.Conditional("DEBUG")]
        public static void OpenConsole()
        {
            // Because of Conditional("DEBUG"), calls to this method are removed from callers
            // compiled without the DEBUG symbol.
            ConsoleNativeMethods.OpenConsole();
        }

        //closing the console means closing our loggin, stdout and maybe the application if there is nothing else running
        [System.Diagnostics.Conditional("DEBUG")]
        public static void CloseConsole()
        {
            // Also debug-only. Calls vanish in builds without DEBUG.
            ConsoleNativeMethods.FreeConsole();
        }

        /// <summary>
        /// Raised with a null sender and the container, while every service in it is still usable.
        /// </summary>
        public static event EventHandler<IUnityContainer> ShuttingDown;

        /// <summary>
        /// Services are resolved after the ShuttingDown handlers run and before disposal, because
        /// disposing the container ends the services it owns. An exception from any step skips all
        /// the steps after it, including the dispose.
        /// </summary>
        public static void Shutdown(IUnityContainer container)
        {
            HasShutdownStarted = true;

            ShuttingDown?.Invoke(null, container);

            var applicationState = container.Resolve<IApplicationState>();
            applicationState.Exit();

            container.Resolve<IEltadorInstance>()
                     .Stop();

            container.Dispose();
        }

        private static readonly Lazy<MethodInfo> ActivePresetIdGetMethod = new Lazy<MethodInfo>(() => ((PropertyInfo)((MemberExpression)((Expression<Func<EmbeddedSettingsProvider, Guid>>)(x => x.ActivePresetId)).Body).Member).GetMethod);
    }
}

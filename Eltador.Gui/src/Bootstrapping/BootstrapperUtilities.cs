using System;
using System.Threading.Tasks;
using System.Windows;
using Unity;

namespace Eltador.Gui.Bootstrapping
{
	public static class BootstrapperUtilities
	{
		/// <summary>
		/// Provides a default logger and attaches it to application start/stop events.
		/// </summary>
		/// <param name="container">The dependency container containing a ILoggerFactor.</param>
		/// <param name="applicationName">The name of the application used for logging.</param>
		/// <returns>Returns a default ILogger for the application.</returns>
		public static ILogger AttachDefaultLoggerToApplication(IUnityContainer container, string applicationName)
		{
			// The name is part of every start and stop log line, so an empty one is rejected.
			if (string.IsNullOrWhiteSpace(applicationName))
			{
				throw new ArgumentException("A non-empty application name must be provided.");
			}

			var loggerFactory = container.Resolve<ILoggerFactory>();
			var logger = loggerFactory.CreateLogger(applicationName);
			logger.LogInformation(applicationName + " started.");

			// Each call adds another set of handlers, so calling it twice logs every event twice.
			TaskScheduler.UnobservedTaskException += (sender, args) =>
			{
				logger.LogError($"Unobserved Task Exception: {args.Exception}");
			};

			AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
			{
				logger.LogError($"Unhandled Exception (IsTerminating: {args.IsTerminating}): {args.ExceptionObject}");
			};

			// Without a WPF Application there is no Exit event, so the "terminated" line is never
			// written.
			if (Application.Current != null)
			{
				Application.Current.Exit += (sender, args) => logger.LogInformation(applicationName + " terminated.");
			}
			else
			{
				logger.LogWarning("Unable to attach to Application event(s).");
			}

			return logger;
		}
	}
}

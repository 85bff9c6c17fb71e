using System;

namespace Eltador;

/// <summary>
/// Shorthands for writing to an <see cref="ILogger"/> at a fixed level, and for creating loggers named after a type.
/// </summary>
public static class LoggerExtensionMethods
{
	public static void LogDebug(this ILogger logger, string text) => logger.Log(LogLevel.Debug, text);

	public static void LogInformation(this ILogger logger, string text) => logger.Log(LogLevel.Information, text);

	public static void LogWarning(this ILogger logger, string text) => logger.Log(LogLevel.Warning, text);

	public static void LogError(this ILogger logger, string text) => logger.Log(LogLevel.Error, text);

	public static void LogCritical(this ILogger logger, string text) => logger.Log(LogLevel.Critical, text);

	/// <summary>
	/// Writes the exception with its stack trace, preceded by <paramref name="message"/> when one is given.
	/// </summary>
	public static void LogException(this ILogger logger, Exception exception, string message = null, LogLevel level = LogLevel.Error)
	{
		var text = string.IsNullOrEmpty(message)
			? exception.ToString()
			: message + Environment.NewLine + exception;
		logger.Log(level, text);
	}

	/// <summary>
	/// Creates a logger named after <typeparamref name="T"/>'s short name.
	/// </summary>
	public static ILogger CreateLogger<T>(this ILoggerFactory loggerFactory) => loggerFactory.CreateLogger(typeof(T).Name);
}

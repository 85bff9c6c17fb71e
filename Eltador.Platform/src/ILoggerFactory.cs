using System;

namespace Eltador;

/// <summary>
/// Creates named loggers and holds one log level shared by all of them.
/// </summary>
public interface ILoggerFactory
{
	/// <summary>
	/// Creates an instance of an implementation of <see cref="ILogger"/>, initialized with the provided name.
	/// </summary>
	/// <param name="name"></param>
	ILogger CreateLogger(string name);

	/// <summary>
	/// The log level, across all implementations. Usually set through the <c>--verbose</c> or <c>--quiet</c>
	/// command-line parameters.
	/// </summary>
	LogLevel GlobalLogLevel { get; set; }
}

/// <summary>
/// Describes the level of logging output
/// </summary>
[Serializable]
public enum LogLevel
{

	/// <summary>
	/// Output information based on the verbose flag
	/// </summary>
	Trace,

	/// <summary>
	/// Output information based on the verbose flag
	/// </summary>
	Debug,

	/// <summary>
	/// Standard information that should always be displayed and written to log file
	/// </summary>
	Information,

	/// <summary>
	/// Standard warning that should always be displayed and written to log file
	/// </summary>
	Warning,

	/// <summary>
	/// Error message that should always be displayed and written to log file
	/// </summary>
	Error,

	/// <summary>
	/// Critical error that should always trigger message box alerts and be written to log file
	/// </summary>
	Critical,

	/// <summary>
	/// Same as <see cref="Information"/>, under the name the log4net mapping and the renderer logger use.
	/// </summary>
	Info = Information,

	/// <summary>
	/// Same as <see cref="Warning"/>, under the name the log4net mapping and the renderer logger use.
	/// </summary>
	Warn = Warning,

	/// <summary>
	/// Same as <see cref="Critical"/>, under the name the plug-in start-up error paths use.
	/// </summary>
	Fatal = Critical
}

using System;

namespace Eltador;

/// <summary>
/// Provides the basic methods and structure for a logger. Handles writing to a log file and the console.
/// </summary>
public interface ILogger
{
	/// <summary>
	/// Writes a formatted line to the console and the log file if there is one.
	/// </summary>
	void Log(LogLevel level, string text);

	/// <summary>
	/// Adds a new indent level to the logger, and returns an <see cref="IDisposable"/> that, when disposed, will exit
	/// the indent level and return it.
	/// </summary>
	IDisposable BeginScope(string textBegin, string textEnd);

	/// <summary>
	/// Checks whether the log level is written [to the log file], or printed to the screen.
	/// </summary>
	/// <param name="level"></param>
	bool IsEnabled(LogLevel level);
}

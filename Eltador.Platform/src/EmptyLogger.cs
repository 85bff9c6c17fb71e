using System;

namespace Eltador;

/// <summary>
/// A logger that writes nothing, for components that need a logger where no log is kept.
/// </summary>
public class EmptyLogger : ILogger
{
	public void Log(LogLevel level, string text)
	{
	}

	public IDisposable BeginScope(string textBegin, string textEnd) => EmptyScope.Instance;

	public bool IsEnabled(LogLevel level) => false;

	private sealed class EmptyScope : IDisposable
	{
		public static readonly EmptyScope Instance = new();

		public void Dispose()
		{
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;

namespace Eltador.Execution;

/// <summary>
/// Provides methods and properties for interacting with a process.
/// </summary>
public interface IProcessHandle
{
	/// <inheritdoc cref="Process.Id"/>
	int Id { get; }

	/// <inheritdoc cref="Process.HasExited"/>
	bool HasExited { get; }

	/// <inheritdoc cref="Process.EnableRaisingEvents" />
	bool EnableRaisingEvents { get; set; }

	/// <inheritdoc cref="Process.MainWindowHandle" />
	IntPtr MainWindowHandle { get; }

	/// <inheritdoc cref="Process.StandardOutput" />
	StreamReader StandardOutput { get; }

	/// <inheritdoc cref="Process.Exited" />
	event EventHandler Exited;

	/// <inheritdoc cref="Process.WaitForExit()" />
	public void WaitForExit();

	/// <inheritdoc cref="Process.Close" />
	void Close();
}

using System;
using System.Diagnostics;
using System.IO;

namespace Eltador.Execution;

/// <summary>
/// Wraps a <see cref="Process"/> so callers see it through <see cref="IProcessHandle"/>.
/// </summary>
public class ProcessHandle : IProcessHandle
{
	private readonly Process _process;

	public ProcessHandle(Process process)
	{
		_process = process;
	}

	/// <inheritdoc />
	public int Id => _process.Id;

	/// <inheritdoc />
	public bool HasExited => _process.HasExited;

	/// <inheritdoc />
	public bool EnableRaisingEvents
	{
		get => _process.EnableRaisingEvents;
		set => _process.EnableRaisingEvents = value;
	}

	/// <inheritdoc />
	public IntPtr MainWindowHandle => _process.MainWindowHandle;

	/// <inheritdoc />
	public StreamReader StandardOutput => _process.StandardOutput;

	/// <inheritdoc />
	public event EventHandler Exited
	{
		add => _process.Exited += value;
		remove => _process.Exited -= value;
	}

	/// <inheritdoc />
	public void WaitForExit()
	{
		_process.WaitForExit();
	}

	/// <inheritdoc />
	public void Close()
	{
		_process.Close();
	}
}

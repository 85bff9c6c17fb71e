using System.Diagnostics;
using System.Runtime.Versioning;

namespace Eltador.Execution;

/// <summary>
/// Provides methods for starting processes and launching executables.
/// </summary>
public interface IProcessProvider
{
	/// <summary>
	/// Starts a process resource by specifying the name of a document or application file, and associates it with a new
	/// <see cref="Process"/> component.
	/// </summary>
	/// <param name="fileName">The name of a document or application file to run in the process.</param>
	/// <returns>A new <see cref="Process"/> component associated with the process resource that is started.</returns>
	IProcessHandle? Start(string fileName);

	/// <summary>
	/// Starts a process resource by specifying the parameters to pass to the process resource, and associates it with a
	/// new <see cref="Process"/> component.
	/// </summary>
	/// <param name="startInfo">The <see cref="ProcessStartInfo"/> that contains the information that is used to start the process, including the file name and any command-line arguments.</param>
	/// <returns>A new <see cref="Process"/> component associated with the process resource that is started, or null if no process resource is started (for example, if an existing process is reused).</returns>
	IProcessHandle? Start(ProcessStartInfo startInfo);

	/// <summary>
	/// Starts a process resource by specifying the parameters to pass to the process resource, and associates it with a
	/// new <see cref="Process"/> component.
	/// </summary>
	/// <param name="startInfo">The <see cref="ProcessStartInfo"/> that contains the information that is used to start the process, including the file name and any command-line arguments.</param>
	/// <returns>A new <see cref="Process"/> component associated with the process resource that is started, or null if no process resource is started (for example, if an existing process is reused).</returns>
	[SupportedOSPlatform("windows5.1.2600")]
	IProcessHandle? StartWithoutInheritedFileHandles(ProcessStartInfo startInfo);

	/// <summary>
	/// Starts a process without a visible window.
	/// </summary>
	/// <param name="fileName"></param>
	/// <param name="arguments"></param>
	IProcessHandle? StartInBackground(string fileName, string arguments);
	
	/// <summary>
	/// Wraps the current process in a handle.
	/// </summary>
	IProcessHandle GetCurrentProcess();

	/// <summary>
	/// Returns a handle for each running process; the list is taken once and is not updated when
	/// processes start or exit.
	/// </summary>
	IProcessHandle[] GetProcesses();
}

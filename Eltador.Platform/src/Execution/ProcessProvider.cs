/*
 * Starts processes and wraps each `System.Diagnostics.Process` it gets in a `ProcessHandle`. The
 * plain `Start` overloads return null when `Process.Start` starts no new process.
 * `StartWithoutInheritedFileHandles` bypasses `Process.Start` on Windows and calls `CreateProcess`
 * itself with handle inheritance turned off. It builds the command line through `BuildCommandLine`
 * and `BuildArguments`, looks up the new process by id, and closes the native handles. On failure
 * it throws a `Win32Exception` whose text comes from `GetErrorMessage`.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Diagnostics.Debug;
using Windows.Win32.System.Threading;

namespace Eltador.Execution;

/// <summary>
/// Provides methods for starting processes and launching executables.
/// </summary>
public class ProcessProvider : IProcessProvider
{
	/// <inheritdoc />
	public IProcessHandle GetCurrentProcess()
	{
		return new ProcessHandle(Process.GetCurrentProcess());
	}

	/// <inheritdoc />
	public IProcessHandle[] GetProcesses()
	{
		// `Cast` makes the array's element type `IProcessHandle` rather than the concrete
		// `ProcessHandle`.
		return Process.GetProcesses()
			.Select(p => new ProcessHandle(p))
			.Cast<IProcessHandle>()
			.ToArray();
	}

	/// <inheritdoc />
	public IProcessHandle? Start(string fileName)
	{
		// A document, folder or address opens through the shell, as Process.Start(fileName) did on the .NET Framework.
		var process = Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
		// `Process.Start` returns null when no new process resource is started, for example when
		// an existing process is reused.
		if (process == null)
		{
			return null;
		}
		
		return new ProcessHandle(process);
	}
	
	/// <inheritdoc />
	public IProcessHandle? Start(ProcessStartInfo startInfo)
	{
		var process = Process.Start(startInfo);
		if (process == null)
		{
			return null;
		}

		return new ProcessHandle(process);
	}

	/// <inheritdoc />
	public IProcessHandle? StartInBackground(string fileName, string arguments)
	{
		// This routes through `Start(ProcessStartInfo)`, so a null result passes straight back to
		// the caller.
		return Start(new ProcessStartInfo()
		{
			FileName = fileName,
			Arguments = arguments,
			CreateNoWindow = true,
			WindowStyle = ProcessWindowStyle.Hidden
		});
	}

	internal static void BuildCommandLine(ProcessStartInfo startInfo, StringBuilder commandLine)
	{
		// Construct a CommandLine field containing startInfo.fileName and startInfo.arguments.
		// Since startInfo.fileName may be either a command (=> resolved using PATH) or
		// the path to an executable, we're a little more defensive here and quote the filename part if it's not already quoted.
		string trimmedApplicationName = startInfo.FileName.Trim();
		// A name such as `notepad` is emitted as `"notepad"`, while `"C:\a b\x.exe"` is already
		// quoted and is copied unchanged.
		bool isAlreadyQuoted = (trimmedApplicationName.Length > 0
		                        && trimmedApplicationName[0] == '"'
		                        && trimmedApplicationName[trimmedApplicationName.Length - 1] == '"');
		if (!isAlreadyQuoted)
		{
			commandLine.Append('"');
		}

		commandLine.Append(trimmedApplicationName);
		if (!isAlreadyQuoted)
		{
			commandLine.Append('"');
		}

		// The arguments follow the quoted name, and `BuildArguments` adds the separating space
		// because the builder is no longer empty.
		BuildArguments(startInfo, commandLine);
	}

	internal static void BuildArguments(ProcessStartInfo startInfo, StringBuilder stringBuilder)
	{
		// `ArgumentList` takes precedence over `Arguments`. Each list item is quoted and escaped
		// by `PasteArguments`, while the `Arguments` string is appended verbatim.
		if (startInfo.ArgumentList.Count > 0)
		{
			foreach (string argument in startInfo.ArgumentList)
			{
				PasteArguments.AppendArgument(stringBuilder, argument);
			}
		}
		else if (!string.IsNullOrEmpty(startInfo.Arguments))
		{
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(' ');
			}

			stringBuilder.Append(startInfo.Arguments);
		}
	}

	/// <inheritdoc />
	[SupportedOSPlatform("windows5.1.2600")]
	public unsafe IProcessHandle StartWithoutInheritedFileHandles(ProcessStartInfo startInfo)
	{
		// Taken from dotnet/src/libraries/System.Diagnostics.Process/src/System/Diagnostics/Process.Win32.cs
		// and adapted to remove dependencies on internal framework methods
		if (startInfo.RedirectStandardInput
		    || startInfo.RedirectStandardOutput
		    || startInfo.RedirectStandardError
		    || !string.IsNullOrEmpty(startInfo.UserName)
		    || startInfo.WindowStyle != ProcessWindowStyle.Normal)
		{
			// Only a plain start is handled here: redirected streams, another user, or a
			// non-normal window style are rejected.
			throw new NotImplementedException();
		}

		/* prepare arguments for CreateProcess*/
		StringBuilder commandLine = new StringBuilder(256);
		BuildCommandLine(startInfo, commandLine);

		// `CreateProcess` requires `cb` to hold the structure's size.
		STARTUPINFOW startupInfo = new() { cb = (uint)sizeof(STARTUPINFOW) };
		PROCESS_CREATION_FLAGS creationFlags = 0;
		if (startInfo.CreateNoWindow)
		{
			creationFlags |= PROCESS_CREATION_FLAGS.CREATE_NO_WINDOW;
		}

		string? workingDirectory = startInfo.WorkingDirectory;
		// An unset `WorkingDirectory` reads as an empty string, so the child starts in this
		// process's current directory.
		if (workingDirectory.Length == 0)
		{
			workingDirectory = Environment.CurrentDirectory;
		}

		// The extra element stays `'\0'`, which gives `CreateProcess` a null-terminated buffer it
		// is allowed to modify.
		char[] commandLineArray = new char[commandLine.Length + 1];
		commandLine.CopyTo(0, commandLineArray, 0, commandLine.Length);
		Span<char> commandLineSpan = commandLineArray.AsSpan();

		BOOL retVal = PInvoke.CreateProcess(
			lpApplicationName: null,
			lpCommandLine: ref commandLineSpan,
			lpProcessAttributes: null,
			lpThreadAttributes: null,
			bInheritHandles: false,
			dwCreationFlags: creationFlags,
			lpEnvironment: null,
			lpCurrentDirectory: workingDirectory,
			lpStartupInfo: in startupInfo,
			lpProcessInformation: out PROCESS_INFORMATION processInformation);

		// The last error is read at once, before the calls below can overwrite it.
		WIN32_ERROR errorCode = (WIN32_ERROR)(retVal ? 0 : Marshal.GetLastWin32Error());

		IProcessHandle? handle = null;
		try
		{
			// `GetProcessById` throws `ArgumentException` when no process with that id is running,
			// and the handle is then left null.
			handle = new ProcessHandle(Process.GetProcessById((int)processInformation.dwProcessId));
		}
		catch (ArgumentException)
		{
			// The process exited immediately : startInfo.FileName would have to have
			// been an invalid value like "cmd" or an application "document" in order to
			// cause that.
			handle = null;
		}

		// Each native handle is closed whether or not creation succeeded. Zero and -1 are skipped
		// because they are not real handles.
		if ((nint)processInformation.hProcess != IntPtr.Zero && (nint)processInformation.hProcess != new IntPtr(-1))
		{
			_ = PInvoke.CloseHandle(processInformation.hProcess);
		}

		if ((nint)processInformation.hThread != IntPtr.Zero && (nint)processInformation.hThread != new IntPtr(-1))
		{
			_ = PInvoke.CloseHandle(processInformation.hThread);
		}

		// The failure is thrown only after the handles are closed, so none of them leak.
		if (!retVal)
		{
			bool isBadExe = (errorCode == WIN32_ERROR.ERROR_BAD_EXE_FORMAT ||
			                 errorCode == WIN32_ERROR.ERROR_EXE_MACHINE_TYPE_MISMATCH);

			// `ThrowWin32Exception` only builds the exception, and this line throws it.
			throw ThrowWin32Exception(
				isBadExe
					? "The specified executable is not a valid application for this OS platform."
					: GetErrorMessage((uint)errorCode),
				(int)errorCode, startInfo.FileName, workingDirectory);

		}

		return handle;
	}

	internal static unsafe string GetErrorMessage(uint errorCode)
	{
		nint pMsgBuf = 0;
		FORMAT_MESSAGE_OPTIONS dwFlags = FORMAT_MESSAGE_OPTIONS.FORMAT_MESSAGE_ALLOCATE_BUFFER |
		                                 FORMAT_MESSAGE_OPTIONS.FORMAT_MESSAGE_FROM_SYSTEM |
		                                 FORMAT_MESSAGE_OPTIONS.FORMAT_MESSAGE_IGNORE_INSERTS;

		try
		{
			// `FORMAT_MESSAGE_ALLOCATE_BUFFER` makes the system allocate the text and write its
			// address into `pMsgBuf`, which is why the address of `pMsgBuf` is passed as the
			// buffer. The `finally` block frees that memory.
			int msgLen = (int)PInvoke.FormatMessage(dwFlags, null, errorCode, 0,
				(PWSTR)(char*)(&pMsgBuf), 0, null);
			if (msgLen > 0)
			{
				return TrimEndWhitespace(new Span<char>((void*)pMsgBuf, msgLen));
			}
		}
		finally
		{
			if (pMsgBuf != 0)
			{
				Marshal.FreeHGlobal(pMsgBuf);
			}
		}

		// When the system has no text for the code, code 255 yields "Unknown error (0xff)".
		return $"Unknown error (0x{errorCode:x})";
	}

	internal static string TrimEndWhitespace(Span<char> buffer)
	{
		var length = buffer.Length;
		// This trims every trailing character at or below a space, so a message ending in "\r\n"
		// loses its line break.
		while (length > 0 && buffer[length - 1] <= ' ')
		{
			length--;
		}

		return buffer[..length].ToString();
	}

	internal static Win32Exception ThrowWin32Exception(string errorMessage, int errorCode, string fileName, string workingDirectory)
	{
		// The file name and working directory are included so the message shows which start
		// attempt failed.
		string message = $"An error occurred trying to start process '{fileName}' with working directory '{workingDirectory}'. {errorMessage}";
		return new Win32Exception(errorCode, message);
	}
}

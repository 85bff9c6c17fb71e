using Mono.Unix;
using Mono.Unix.Native;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.FileSystem;

/// <summary>
/// Provides access to the file system of the machine the program runs on.
/// </summary>
public class NativeFileSystemProvider : IFileSystemProvider
{
	/// <summary>
	/// The buffer size <see cref="File.OpenRead"/> uses, taken when the caller gives none.
	/// </summary>
	private const int DefaultBufferSize = 4096;

	private readonly ILogger _logger;

	public NativeFileSystemProvider(ILogger logger)
	{
		_logger = logger;
	}

	/// <inheritdoc />
	public byte[] ReadAllBytes(string filename) => File.ReadAllBytes(filename);

	/// <inheritdoc />
	public Task<byte[]> ReadAllBytesAsync(string filename, CancellationToken cancellationToken = default) =>
		File.ReadAllBytesAsync(filename, cancellationToken);

	/// <inheritdoc />
	public string ReadAllText(string filename) => File.ReadAllText(filename);

	/// <inheritdoc />
	public Task<string> ReadAllTextAsync(string filename) => File.ReadAllTextAsync(filename);

	/// <inheritdoc />
	public Stream OpenRead(string filename, int? bufferSize = null) =>
		new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize ?? DefaultBufferSize);

	/// <inheritdoc />
	public void WriteAllBytes(string filename, byte[] content) => File.WriteAllBytes(filename, content);

	/// <inheritdoc />
	public Task WriteAllBytesAsync(string filename, byte[] content) => File.WriteAllBytesAsync(filename, content);

	/// <inheritdoc />
	public void WriteAllText(string filename, string content) => File.WriteAllText(filename, content);

	/// <inheritdoc />
	public Task WriteAllTextAsync(string filename, string content) => File.WriteAllTextAsync(filename, content);

	/// <inheritdoc />
	public Stream OpenWrite(string filename) => File.OpenWrite(filename);

	/// <inheritdoc />
	public Stream Create(string filename) => File.Create(filename);

	/// <inheritdoc />
	public Stream Create(string filename, int bufferSize, FileOptions options) => File.Create(filename, bufferSize, options);

	/// <inheritdoc />
	public StreamWriter CreateText(string filename) => File.CreateText(filename);

	/// <inheritdoc />
	public bool Exists(string? filename) => File.Exists(filename);

	/// <inheritdoc />
	public void Move(string currentPath, string newPath) => File.Move(currentPath, newPath);

	/// <inheritdoc />
	public void Delete(string filename) => File.Delete(filename);

	/// <inheritdoc />
	public bool DirectoryExists(string? dirName) => Directory.Exists(dirName);

	/// <inheritdoc />
	public IFileInfo GetFileInfo(string filename) => new NativeFileInfo(new FileInfo(filename));

	/// <inheritdoc />
	public DateTime GetLastWriteTime(string filename) => File.GetLastWriteTime(filename);

	/// <inheritdoc />
	public IDirectoryInfo GetDirectoryInfo(string dirName) => new NativeDirectoryInfo(new DirectoryInfo(dirName));

	/// <inheritdoc />
	public void CreateDirectory(string dirName) => Directory.CreateDirectory(dirName);

	/// <inheritdoc />
	public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) =>
		Directory.EnumerateFiles(path, searchPattern, searchOption);

	/// <inheritdoc />
	public IEnumerable<string> EnumerateFiles(string path, string searchPattern, EnumerationOptions enumerationOptions) =>
		Directory.EnumerateFiles(path, searchPattern, enumerationOptions);

	/// <inheritdoc />
	public IFileSystemWatcher CreateFileSystemWatcher(string path, string filter, WatcherSpecs specs) =>
		new NativeFileSystemWatcher(path, filter, specs);

	/// <inheritdoc />
	public void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);

	/// <inheritdoc />
	public string[] GetFiles(string sourceDirectory, string pattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly) =>
		Directory.GetFiles(sourceDirectory, pattern, searchOption);

	/// <inheritdoc />
	public string[] GetFiles(string sourceDirectory, string pattern, EnumerationOptions enumerationOptions) =>
		Directory.GetFiles(sourceDirectory, pattern, enumerationOptions);

	/// <inheritdoc />
	public string[] GetDirectories(string sourceDirectory) => Directory.GetDirectories(sourceDirectory);

	/// <inheritdoc />
	public void Copy(string sourceFile, string targetFile, bool overwrite = true) => File.Copy(sourceFile, targetFile, overwrite);

	/// <inheritdoc />
	public string[] ReadAllLines(string filename) => File.ReadAllLines(filename);

	/// <inheritdoc />
	public Task<string[]> ReadAllLinesAsync(string filename) => File.ReadAllLinesAsync(filename);

	/// <inheritdoc />
	public void WriteAllLines(string filename, IReadOnlyCollection<string> lines) => File.WriteAllLines(filename, lines);

	/// <inheritdoc />
	public Task WriteAllLinesAsync(string filename, IReadOnlyCollection<string> lines) => File.WriteAllLinesAsync(filename, lines);

	/// <inheritdoc />
	public string GetTempFileName() => Path.GetTempFileName();

	/// <inheritdoc />
	public IFileInfo? CreateSymbolicLink(string path, string pathToTarget) =>
		File.CreateSymbolicLink(path, pathToTarget) is FileInfo link ? new NativeFileInfo(link) : null;

	/// <inheritdoc />
	public IDirectoryInfo? CreateDirectorySymbolicLink(string path, string pathToTarget) =>
		Directory.CreateSymbolicLink(path, pathToTarget) is DirectoryInfo link ? new NativeDirectoryInfo(link) : null;

	/// <inheritdoc />
	public bool CreateFileHardLink(string path, string pathToTarget)
	{
		if (OperatingSystem.IsWindows())
		{
			if (CreateHardLinkW(path, pathToTarget, IntPtr.Zero))
			{
				return true;
			}

			_logger.LogWarning($"Could not create hard link '{path}' to '{pathToTarget}': {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
			return false;
		}

		if (Syscall.link(pathToTarget, path) == 0)
		{
			return true;
		}

		_logger.LogWarning($"Could not create hard link '{path}' to '{pathToTarget}': {Stdlib.GetLastError()}");
		return false;
	}

	/// <inheritdoc />
	[SupportedOSPlatform("windows")]
	public string GetShortPathName(string path)
	{
		// The first call returns the needed buffer length including the terminating zero.
		uint length = GetShortPathNameW(path, null, 0);
		if (length == 0)
		{
			_logger.LogWarning($"Could not get the short path of '{path}': {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
			return string.Empty;
		}

		var buffer = new StringBuilder((int)length);
		// The second call returns the length without the terminating zero.
		length = GetShortPathNameW(path, buffer, length);
		if (length == 0)
		{
			_logger.LogWarning($"Could not get the short path of '{path}': {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
			return string.Empty;
		}

		return buffer.ToString();
	}

	/// <inheritdoc />
	[SupportedOSPlatform("macos")]
	public void CreateDirectory(string path, long ownerUserId, long ownerGroupId, FileAccessPermissions permissions)
	{
		if (OperatingSystem.IsWindows())
		{
			// Directory.CreateDirectory succeeds on an existing directory, mkdir does not.
			if (Directory.Exists(path))
			{
				throw new IOException($"The directory '{path}' already exists.");
			}

			Directory.CreateDirectory(path);
			return;
		}

		var directory = new UnixDirectoryInfo(path);
		directory.Create(permissions);
		// mkdir masks the mode with the process umask, so the permissions are set again.
		directory.FileAccessPermissions = permissions;
		directory.SetOwner(ownerUserId, ownerGroupId);
	}

	/// <inheritdoc />
	[SupportedOSPlatform("macos")]
	public void SetOwner(string path, long ownerUserId, long ownerGroupId)
	{
		UnixFileSystemInfo.GetFileSystemEntry(path).SetOwner(ownerUserId, ownerGroupId);
	}

	/// <inheritdoc />
	[SupportedOSPlatform("macos")]
	public void SetPermissions(string path, FileAccessPermissions permissions)
	{
		UnixFileSystemInfo.GetFileSystemEntry(path).FileAccessPermissions = permissions;
	}

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
	private static extern uint GetShortPathNameW(string lpszLongPath, StringBuilder lpszShortPath, uint cchBuffer);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool CreateHardLinkW(string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);
}

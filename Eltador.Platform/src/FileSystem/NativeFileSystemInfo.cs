using Mono.Unix;
using System;
using System.IO;
using System.Runtime.Versioning;

namespace Eltador.FileSystem;

/// <summary>
/// The part of <see cref="IFileSystemInfo"/> that files and directories share, read from the file system.
/// </summary>
public abstract class NativeFileSystemInfo : IFileSystemInfo
{
	private readonly FileSystemInfo _info;

	protected NativeFileSystemInfo(FileSystemInfo info)
	{
		_info = info;
	}

	/// <inheritdoc />
	public string Name => _info.Name;

	/// <inheritdoc />
	public string FullName => _info.FullName;

	/// <inheritdoc />
	public DateTime LastWriteTime => _info.LastWriteTime;

	/// <inheritdoc />
	public string? LinkTarget => _info.LinkTarget;

	/// <inheritdoc />
	[SupportedOSPlatform("macos")]
	public IUserInfo UserInfo => new NativeUserInfo(UnixFileSystemInfo.GetFileSystemEntry(FullName).OwnerUserId);

	/// <inheritdoc />
	[SupportedOSPlatform("macos")]
	public IGroupInfo GroupInfo => new NativeGroupInfo(UnixFileSystemInfo.GetFileSystemEntry(FullName).OwnerGroupId);

	/// <inheritdoc />
	[SupportedOSPlatform("macos")]
	public FileAccessPermissions FileAccessPermissions => UnixFileSystemInfo.GetFileSystemEntry(FullName).FileAccessPermissions;
}

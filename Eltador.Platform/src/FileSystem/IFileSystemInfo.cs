using Mono.Unix;
using System;
using System.Runtime.Versioning;

namespace Eltador.FileSystem;

/// <summary>
/// Provides access to file and directory information.
/// </summary>
public interface IFileSystemInfo
{
    /// <inheritdoc cref="System.IO.FileSystemInfo.Name" />
    string Name { get; }

    /// <inheritdoc cref="System.IO.FileSystemInfo.FullName" />
    string FullName { get; }

    /// <inheritdoc cref="System.IO.FileSystemInfo.LastWriteTime" />
    DateTime LastWriteTime { get; }

    /// <inheritdoc cref="System.IO.FileSystemInfo.LinkTarget" />
    string? LinkTarget { get; }

    /// <summary>
    /// Gets the information about the user owning this file. 
    /// </summary>
    [SupportedOSPlatform("macos")]
    IUserInfo UserInfo { get; }

    /// <summary>
    /// Gets the information about the group owning this file.
    /// </summary>
    [SupportedOSPlatform("macos")]
    IGroupInfo GroupInfo { get; }

    /// <summary>
    /// Gets the Unix file permissions of this file.
    /// </summary>
    [SupportedOSPlatform("macos")]
    FileAccessPermissions FileAccessPermissions { get; }
}

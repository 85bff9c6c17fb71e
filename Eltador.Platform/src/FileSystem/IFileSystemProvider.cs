using Mono.Unix;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.FileSystem;

/// <summary>
/// Provides access to the file system.
/// </summary>
public interface IFileSystemProvider
{
    /// <inheritdoc cref="System.IO.File.ReadAllBytes"/>
    byte[] ReadAllBytes(string filename);

    /// <inheritdoc cref="File.ReadAllBytesAsync(string, CancellationToken)"/>
    Task<byte[]> ReadAllBytesAsync(string filename, CancellationToken cancellationToken = default);

    /// <inheritdoc cref="System.IO.File.ReadAllText(string)"/>
    string ReadAllText(string filename);

    /// <inheritdoc cref="System.IO.File.ReadAllTextAsync(string)"/>
    Task<string> ReadAllTextAsync(string filename);

    /// <summary>
    /// Initializes a new instance of <see cref="FileStream"/> class with the
    /// specified path, creation mode, read/write and sharing permission, the
    /// access other FileStreams can have to the same file, the buffer size,
    /// additional file options and the allocation size.
    /// </summary>
    /// <param name="filename">A file path.</param>
    /// <param name="bufferSize">The buffer size.</param>
    /// <returns>An instance of <see cref="FileStream"/> for an existing file.</returns>
    Stream OpenRead(string filename, int? bufferSize = null);

    /// <inheritdoc cref="File.WriteAllBytes(string, byte[])"/>
    void WriteAllBytes(string filename, byte[] content);

    /// <inheritdoc cref="File.WriteAllBytesAsync(string, byte[], CancellationToken)"/>
    Task WriteAllBytesAsync(string filename, byte[] content);

    /// <inheritdoc cref="File.WriteAllText(string, string)"/>
    void WriteAllText(string filename, string content);

    /// <inheritdoc cref="File.WriteAllTextAsync(string, string, CancellationToken)"/>
    Task WriteAllTextAsync(string filename, string content);

    /// <summary>
    /// Initializes a new instance of <see cref="FileStream"/> class with the
    /// specified path, creation mode, read/write and sharing permission, the
    /// access other FileStreams can have to the same file, the buffer size,
    /// additional file options and the allocation size.
    /// </summary>
    /// <param name="filename">A file path.</param>
    /// <returns>An instance of <see cref="FileStream"/> for an existing file.</returns>
    Stream OpenWrite(string filename);

    /// <summary>
    /// Initializes a new instance of <see cref="FileStream"/> class with the
    /// specified path, creation mode, read/write and sharing permission, the
    /// access other FileStreams can have to the same file, the buffer size,
    /// additional file options and the allocation size.
    /// </summary>
    /// <param name="filename">A file path.</param>
    /// <returns>An instance of <see cref="FileStream"/> for an existing file.</returns>
    Stream Create(string filename);
    /// <summary>
    /// Initializes a new instance of <see cref="FileStream"/> class with the
    /// specified path, creation mode, read/write and sharing permission, the
    /// access other FileStreams can have to the same file, the buffer size,
    /// additional file options and the allocation size.
    /// </summary>
    /// <param name="filename">A file path.</param>
    /// <param name="bufferSize">The buffer size.</param>
    /// <param name="options">Options for a FileStream.</param>
    /// <returns>An instance of <see cref="FileStream"/> for an existing file.</returns>
    Stream Create(string filename, int bufferSize, FileOptions options);
    /// <summary>
    /// Initializes an instance of <see cref="StreamWriter"/> class for the specified file on the current path.
    /// </summary>
    /// <param name="filename">The complete file path.</param>
    /// <returns>
    /// An instance of <see cref="StreamWriter"/>.
    /// </returns>
    StreamWriter CreateText(string filename);

    /// <inheritdoc cref="System.IO.File.Exists(string)"/>
    bool Exists([NotNullWhen(true)] string? filename);

    /// <inheritdoc cref="System.IO.File.Move(string, string)"/>
    void Move(string currentPath, string newPath);

    /// <inheritdoc cref="System.IO.File.Delete(string)"/>
    void Delete(string filename);

    /// <inheritdoc cref="System.IO.Directory.Exists(string)"/>
    bool DirectoryExists([NotNullWhen(true)] string? dirName);

    /// <summary>
    /// Gets information about the specified file
    /// </summary>
    /// <param name="filename">The path of the file for which we will query information for</param>
    /// <returns>An <see cref="IFileInfo"/> instance with information about the specified file</returns>
    IFileInfo GetFileInfo(string filename);

    /// <summary>
    /// Returns the datetime the file was logically last written to.
    /// </summary> 
    DateTime GetLastWriteTime(string filename);

    /// <summary>
    /// Gets information about the specified directory
    /// </summary>
    /// <param name="dirName">The path of the directory for which we will query information for</param>
    /// <returns>An <see cref="IDirectoryInfo"/> instance with information about the specified directory</returns>
    IDirectoryInfo GetDirectoryInfo(string dirName);

    /// <summary>
    /// Creates a recursive directory at a given path
    /// </summary>
    /// <param name="dirName">The path of the directory that we want to create</param>
    /// <exception cref="UnauthorizedAccessException">If we don't have write permissions</exception>
    void CreateDirectory(string dirName);

    /// <summary>
    /// Returns an enumerable collection of full file names in a specified
    /// <paramref name="path"/> that match a specified search
    /// <paramref name="searchPattern"/> and search subdirectory option.
    /// </summary>
    /// <returns>
    /// An enumerable collection of full file names that match a specified search
    /// pattern and search subdirectory option.
    /// </returns>
    IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);

    /// <summary>
    /// Returns an enumerable collection of full file names in a specified
    /// <paramref name="path"/> that match a specified search.
    /// </summary>
    /// <returns>
    /// An enumerable collection of full file names that match a specified search.
    /// </returns>
    IEnumerable<string> EnumerateFiles(string path, string searchPattern, EnumerationOptions enumerationOptions);

    /// <summary>
    /// Intitialize a new instance of <see cref="IFileSystemWatcher"/> on the given <paramref name="path"/>.
    /// Watches the <paramref name="path"/> specified for all files, or, if a <paramref name="filter"/> is
    /// specified, those files that match the filter.
    /// </summary>
    /// <param name="path">The path to monitor.</param>
    /// <param name="filter">The filter to monitor.</param>
    /// <param name="specs">The watcher specs to use.</param>
    /// <returns>An instance of <see cref="IFileSystemWatcher"/>.</returns>
    IFileSystemWatcher CreateFileSystemWatcher(string path, string filter, WatcherSpecs specs);

    /// <inheritdoc cref="System.IO.Directory.Delete(string, bool)" />
    void DeleteDirectory(string path, bool recursive);

    /// <summary>
    /// Returns the names of files in the specified <paramref name="sourceDirectory"/> that match the specified
    /// search <paramref name="pattern"/>, using a value to determine whether to search subdirectories.
    /// </summary>
    /// <returns>
    /// An enumerable collection of full file names that match a specified search pattern and search subdirectory option.
    /// </returns>
    string[] GetFiles(string sourceDirectory, string pattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly);

    /// <summary>
    /// Returns the names of files (including their paths) in the specified <paramref name="sourceDirectory"/> that
    /// match the specified search <paramref name="pattern"/> and enumeration options.
    /// </summary>
    /// <returns>
    /// An enumerable collection of full file names that match a specified search pattern and search subdirectory option.
    /// </returns>
    string[] GetFiles(string sourceDirectory, string pattern, EnumerationOptions enumerationOptions);

    /// <summary>
    /// Returns the names of subdirectories (including their paths) in the specified <paramref name="sourceDirectory"/>.
    /// </summary>
    string[] GetDirectories(string sourceDirectory);

    /// <inheritdoc cref="System.IO.File.Copy(string, string, bool)" />
    void Copy(string sourceFile, string targetFile, bool overwrite = true);

    /// <inheritdoc cref="File.ReadAllLines(string)"/>
    string[] ReadAllLines(string filename);

    /// <inheritdoc cref="File.ReadAllLinesAsync(string)"/>
    Task<string[]> ReadAllLinesAsync(string filename);

    /// <inheritdoc cref="File.WriteAllLines(string, IEnumerable{string})"/>
    void WriteAllLines(string filename, IReadOnlyCollection<string> lines);

    /// <inheritdoc cref="File.WriteAllLinesAsync(string, IEnumerable{string}, CancellationToken)"/>
    Task WriteAllLinesAsync(string filename, IReadOnlyCollection<string> lines);

    /// <inheritdoc cref="Path.GetTempFileName"/>
    string GetTempFileName();

    /// <inheritdoc cref="FileSystemInfo.CreateAsSymbolicLink(string)"/>
    IFileInfo? CreateSymbolicLink(string path, string pathToTarget);

    /// <inheritdoc cref="DirectoryInfo.CreateAsSymbolicLink(string)"/>
    IDirectoryInfo? CreateDirectorySymbolicLink(string path, string pathToTarget);

    /// <summary>
    /// Creates a hard link at <paramref name="path"/> that points to <paramref name="pathToTarget"/>.
    /// </summary>
    bool CreateFileHardLink(string path, string pathToTarget);

    /// <summary>
    /// Gets the short path name of an existing file or directory.
    /// </summary>
    /// <returns>
    /// The short path name, or an empty string if the operation fails.
    /// </returns>
	[SupportedOSPlatform("windows")]
    string GetShortPathName(string path);

    /// <summary>
    /// Creates the directory, yielding a non-recursive directory, its net effect equals
    /// to the mkdir command. Handles platform differences (e.g checks for existence before creation
    /// on Windows because Windows always succeeds).
    /// </summary>
    /// <param name="path">Location of the new directory</param>
    /// <param name="ownerUserId">User identifier of the owner of the directory</param>
    /// <param name="ownerGroupId">Group identifier of the owner of the directory</param>
    /// <param name="permissions">Permissions that will be set on directory</param>
    /// <exception cref="IOException">If the directory exists already</exception>
    [SupportedOSPlatform("macos")]
    void CreateDirectory(string path, long ownerUserId, long ownerGroupId, FileAccessPermissions permissions);

    /// <summary>
    /// Sets user and group IDs for standard, nonsymbolic, ownership for the file or
    /// directory specified by path.
    /// </summary>
    /// <param name="path">Location of the file/directory</param>
    /// <param name="ownerUserId">User identifier to set as owner of the directory/file</param>
    /// <param name="ownerGroupId">Group identifier to set as owner of the directory/file</param>
    /// <exception cref="UnauthorizedAccessException">If permissions were denied on file/dir</exception>
    [SupportedOSPlatform("macos")]
    void SetOwner(string path, long ownerUserId, long ownerGroupId);

    /// <summary>
    /// Sets read, write and execute permissions of path to directory/file.
    /// </summary>
    /// <param name="path">Location of the file/directory</param>
    /// <param name="permissions">The permissions to set</param>
    /// <exception cref="UnauthorizedAccessException">If permissions were denied on file/dir</exception>
    [SupportedOSPlatform("macos")]
    void SetPermissions(string path, FileAccessPermissions permissions);
}

using System.IO;

namespace Eltador.FileSystem;

/// <summary>Exposes instance methods for enumerating through directories and subdirectories.</summary>
public interface IDirectoryInfo : IFileSystemInfo
{
	/// <summary>Returns the files in the directory.</summary>
	/// <returns>
	/// <para>An array of <see cref="IFileInfo"/> objects available in the directory.</para>
	/// </returns>
	/// <exception cref="T:System.IO.IOException">The directory is invalid, such as residing on an unmapped drive.-or-An I/O error occurred, such as the specified file is in use.</exception>
	/// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission.</exception>
	/// <exception cref="T:System.UnauthorizedAccessException">The caller does not have the required permission.</exception>
	IFileInfo[] GetFiles();

	/// <summary>Returns the subdirectories of the current directory.</summary>
	/// <returns>
	/// <para>An array of <see cref="IDirectoryInfo" /> objects.</para>
	/// </returns>
	/// <exception cref="T:System.IO.DirectoryNotFoundException">The path is invalid, such as being on an unmapped drive.</exception>
	/// <exception cref="T:System.IO.IOException">There was an I/O error.</exception>
	/// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission.</exception>
	/// <exception cref="T:System.UnauthorizedAccessException">The caller does not have the required permission.</exception>
	IDirectoryInfo[] GetDirectories();

	/// <summary>
	/// Attempts to resolve a symbolic link to a path, e.g., the directory linked.
	/// </summary>
	/// <param name="returnFinalTarget">
	/// <para>
	/// If false, only returns the direct target of the link. If true and the target is also a link,
	/// resolves the nested link, recursively, until the target is found.
	/// </para>
	/// <para>
	/// If a cycle is detected, throws an <see cref="IOException"/>.
	/// </para>
	/// </param>
	/// <returns>
	/// The <see cref="IDirectoryInfo"/> object linked by this <see cref="IDirectoryInfo"/>. If the
	/// current file is not a symbolic link, null is returned.
	/// </returns>
	/// <exception cref="IOException"></exception>
	IDirectoryInfo? ResolveLinkTarget(bool returnFinalTarget);
}

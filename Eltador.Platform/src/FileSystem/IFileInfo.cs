using System.IO;

namespace Eltador.FileSystem;

/// <summary>Provides properties and instance methods for files.</summary>
public interface IFileInfo : IFileSystemInfo
{
	/// <summary>Gets the size, in bytes, of the current file.</summary>
	/// <returns>
	/// <para>The size of the current file in bytes.</para>
	/// </returns>
	/// <exception cref="T:System.IO.FileNotFoundException">The file does not exist.-or- The Length property is called for a directory.</exception>
	/// <exception cref="T:System.IO.IOException">
	/// <see cref="FileInfo.Refresh" /> cannot update the state of the file or directory.</exception>
	long Length { get; }

	/// <summary>
	/// Attempts to resolve a symbolic link to a path, e.g., the file linked.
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
	/// The <see cref="IFileInfo"/> object linked by this <see cref="IFileInfo"/>. If the
	/// current file is not a symbolic link, null is returned.
	/// </returns>
	/// <exception cref="IOException"></exception>
	IFileInfo? ResolveLinkTarget(bool returnFinalTarget);
}

using System.IO;

namespace Eltador.FileSystem;

/// <summary>
/// An <see cref="IFileInfo"/> over a <see cref="FileInfo"/>.
/// </summary>
public class NativeFileInfo : NativeFileSystemInfo, IFileInfo
{
	private readonly FileInfo _fileInfo;

	public NativeFileInfo(FileInfo fileInfo) : base(fileInfo)
	{
		_fileInfo = fileInfo;
	}

	/// <inheritdoc />
	public long Length => _fileInfo.Length;

	/// <inheritdoc />
	public IFileInfo? ResolveLinkTarget(bool returnFinalTarget)
	{
		return _fileInfo.ResolveLinkTarget(returnFinalTarget) is FileInfo target ? new NativeFileInfo(target) : null;
	}
}

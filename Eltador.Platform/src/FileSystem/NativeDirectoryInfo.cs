using System.IO;
using System.Linq;

namespace Eltador.FileSystem;

/// <summary>
/// An <see cref="IDirectoryInfo"/> over a <see cref="DirectoryInfo"/>.
/// </summary>
public class NativeDirectoryInfo : NativeFileSystemInfo, IDirectoryInfo
{
	private readonly DirectoryInfo _directoryInfo;

	public NativeDirectoryInfo(DirectoryInfo directoryInfo) : base(directoryInfo)
	{
		_directoryInfo = directoryInfo;
	}

	/// <inheritdoc />
	public IFileInfo[] GetFiles()
	{
		return _directoryInfo.GetFiles().Select(file => (IFileInfo)new NativeFileInfo(file)).ToArray();
	}

	/// <inheritdoc />
	public IDirectoryInfo[] GetDirectories()
	{
		return _directoryInfo.GetDirectories().Select(directory => (IDirectoryInfo)new NativeDirectoryInfo(directory)).ToArray();
	}

	/// <inheritdoc />
	public IDirectoryInfo? ResolveLinkTarget(bool returnFinalTarget)
	{
		return _directoryInfo.ResolveLinkTarget(returnFinalTarget) is DirectoryInfo target ? new NativeDirectoryInfo(target) : null;
	}
}

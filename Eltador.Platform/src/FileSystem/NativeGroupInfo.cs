using System.Runtime.Versioning;

namespace Eltador.FileSystem;

/// <summary>
/// The owning group of a file, as read from the file system.
/// </summary>
[SupportedOSPlatform("macos")]
public class NativeGroupInfo : IGroupInfo
{
	public NativeGroupInfo(long groupId)
	{
		GroupId = groupId;
	}

	/// <inheritdoc />
	public long GroupId { get; }
}

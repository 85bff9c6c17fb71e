using System.Runtime.Versioning;

namespace Eltador.FileSystem;

/// <summary>
/// The owning user of a file, as read from the file system.
/// </summary>
[SupportedOSPlatform("macos")]
public class NativeUserInfo : IUserInfo
{
	public NativeUserInfo(long userId)
	{
		UserId = userId;
	}

	/// <inheritdoc />
	public long UserId { get; }
}

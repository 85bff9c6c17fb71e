using System.Runtime.Versioning;

namespace Eltador.FileSystem;

/// <summary>
/// Provides ability to query information about a user
/// </summary>
[SupportedOSPlatform("macos")]
public interface IUserInfo
{
    /// <summary>
    /// The user id
    /// </summary>
    long UserId { get; }
}

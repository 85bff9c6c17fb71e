using System.Runtime.Versioning;

namespace Eltador.FileSystem;

/// <summary>
/// Provides ability to query information about a group
/// </summary>
[SupportedOSPlatform("macos")]
public interface IGroupInfo
{
    /// <summary>
    /// The group id
    /// </summary>
    long GroupId { get; }
}

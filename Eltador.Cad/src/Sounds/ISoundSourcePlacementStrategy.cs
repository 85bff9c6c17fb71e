namespace Eltador.Cad.Sounds;

/// <summary>
/// Placement may complete asynchronously; the host pulls the path later.
/// </summary>
public interface ISoundSourcePlacementStrategy
{
    /// <summary>
    /// Can asynchronously spawn the placement dialog and forget it for the host to pull out a path.
    /// </summary>
    Task PlaceSoundSourceAsync(string file);
}

namespace Eltador.Cad.FlatWorld;

/// <summary>
/// Handle to a flattened snapshot of the exported world. It can be read in full or diffed against
/// another handle.
/// </summary>
public interface IFlatWorldHandle
{
    /// <summary>
    /// Returns the full content of this world.
    /// </summary>
    Task<FlatWorldSnapshot> GetWorldSnapshotAsync();
    
    /// <summary>
    /// Returns only the changes relative to the given base handle, which avoids resending unchanged
    /// content.
    /// </summary>
    Task<FlatWorldDelta> GetWorldDeltaFromAsync(IFlatWorldHandle baseWorldHandle);
    
    /// <summary>
    /// Returns the world handle which best matches the current scene, for the first 
    /// <see cref="IFlatWorldHandle"/> instance in the given array.
    /// </summary>
    /// <remarks>
    /// There has to be at least one match.
    /// </remarks>
    /// <exception cref="ArgumentException">
    /// Thrown if there's not at least one available match.
    /// </exception>
    Task<IFlatWorldHandle> PickBestMatchAsync(IFlatWorldHandle[] candidates);
}

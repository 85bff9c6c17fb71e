/*
 * Wraps an ExportedWorld together with the flat-world context it belongs to and serves flat
 * snapshots and deltas from it. Deltas and best-match choice work only between handles whose
 * contexts are equal. Conversions run synchronously and are returned as completed tasks.
 */
using Eltador.Cad.ExportedWorld;

namespace Eltador.Cad.FlatWorld;

public class FlatWorldHandle : IFlatWorldHandle
{
    private readonly FlatWorldContext _worldContext;

    internal ExportedWorld.ExportedWorld World { get; }

    public FlatWorldHandle(ExportedWorld.ExportedWorld world, FlatWorldContext worldContext)
    {
        World = world;
        _worldContext = worldContext;
    }

    public Task<FlatWorldSnapshot> GetWorldSnapshotAsync()
        => Task.FromResult(FlatWorldConverterFromExportedWorld.ConvertWorld(World, _worldContext));

    public Task<FlatWorldDelta> GetWorldDeltaFromAsync(IFlatWorldHandle baseWorldHandle)
    {
        // Throws InvalidCastException if the handle is another IFlatWorldHandle implementation.
        var baseWorld = (FlatWorldHandle)baseWorldHandle;
        if (baseWorld._worldContext != _worldContext)
            throw new ArgumentException("baseWorld doesn't match", nameof(baseWorldHandle));

        return Task.FromResult(FlatWorldConverterFromExportedWorld.ConvertWorld(World, baseWorld.World, _worldContext));
    }

    /// <summary>
    /// Returns the first candidate of this type with an equal context, or null when none matches.
    /// </summary>
    public Task<IFlatWorldHandle?> PickBestMatchAsync(IFlatWorldHandle[] candidates)
        => Task.FromResult(
            candidates
                .OfType<FlatWorldHandle>()
                .FirstOrDefault(x => x._worldContext == _worldContext) as IFlatWorldHandle);
}

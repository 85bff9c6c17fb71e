/*
 * Assigns integer-backed ids to material and asset-group export ids, model definitions and entity
 * paths, one per distinct key, stable for the life of the context. All four kinds draw from one
 * shared counter, so mapped ids never repeat a number, even across kinds. Map methods create an id
 * on first sight and may run concurrently. Get methods only look up and throw KeyNotFoundException
 * for a key never mapped, so Map must come first. Instance ids also keep a reverse table back to
 * tree paths.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.WorldExport;

using System.Collections.Concurrent;
using System.Threading;

namespace Eltador.Cad.FlatWorld;

public class FlatWorldContext
{
    /// <summary>
    /// Incremented before use, so the first id handed out is 1, the next 2, and so on.
    /// </summary>
    private int _lastId;

    private readonly ConcurrentDictionary<ExportId, FlatWorldMaterialId> _materialIds = new();

    internal FlatWorldMaterialId GetMaterialId(ExportId materialId)
    {
        return _materialIds[materialId];
    }

    public FlatWorldMaterialId MapMaterialId(ExportId materialId)
    {
        if (!_materialIds.TryGetValue(materialId, out FlatWorldMaterialId mapped))
        {
            FlatWorldMaterialId newId = new(Interlocked.Increment(ref _lastId));
            // If two threads race on a new key, GetOrAdd keeps whichever id was stored first and
            // the other counter value is dropped, leaving a gap in the numbering.
            mapped = _materialIds.GetOrAdd(materialId, newId);
        }

        return mapped;
    }

    private readonly ConcurrentDictionary<ExportedModelDefinition, FlatWorldContentId> _contentIds = new();
    internal ConcurrentDictionary<ExportedModelDefinition, ExportedModelContent> ConvertedContents { get; } = new();

    internal FlatWorldContentId GetContentId(ExportedModelDefinition definition)
    {
        return _contentIds[definition];
    }

    public FlatWorldContentId MapContentId(ExportedModelDefinition definition)
    {
        if (!_contentIds.TryGetValue(definition, out FlatWorldContentId mapped))
        {
            FlatWorldContentId newId = new(Interlocked.Increment(ref _lastId));
            mapped = _contentIds.GetOrAdd(definition, newId);
        }

        return mapped;
    }

    private readonly ConcurrentDictionary<EntityPath, FlatWorldContentInstanceId> _instanceIds = new();
    private readonly ConcurrentDictionary<FlatWorldContentInstanceId, EntityPath> _reverseInstanceIds = new();

    internal FlatWorldContentInstanceId GetInstanceId(EntityPath path)
    {
        return _instanceIds[path];
    }

    public FlatWorldContentInstanceId MapInstanceId(EntityPath path)
    {
        if (!_instanceIds.TryGetValue(path, out FlatWorldContentInstanceId mapped))
        {
            FlatWorldContentInstanceId newId = new(Interlocked.Increment(ref _lastId));
            // The reverse entry is written before the id is published in the forward table, so any
            // id this method returns can be reversed.
            _reverseInstanceIds.TryAdd(newId, path);
            mapped = _instanceIds.GetOrAdd(path, newId);
        }

        return mapped;
    }

    public FlatWorldContentInstanceId MapInstanceId(TreePath path)
    {
        return MapInstanceId(EntityPath.CreateFromTreePath(path));
    }

    public TreePath ReverseMapInstanceId(FlatWorldContentInstanceId instanceId)
    {
        // Throws KeyNotFoundException for an id that MapInstanceId of this context never produced.
        return _reverseInstanceIds[instanceId].ToTreePath();
    }

    private readonly ConcurrentDictionary<ExportId, FlatWorldAssetGroupId> _assetGroupIds = new();

    public FlatWorldAssetGroupId MapAssetGroupId(ExportId assetGroupId)
    {
        if (!_assetGroupIds.TryGetValue(assetGroupId, out FlatWorldAssetGroupId mapped))
        {
            FlatWorldAssetGroupId newId = new(Interlocked.Increment(ref _lastId));
            mapped = _assetGroupIds.GetOrAdd(assetGroupId, newId);
        }

        return mapped;
    }
}

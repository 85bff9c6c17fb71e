using System;
using System.Collections.Generic;

namespace Eltador.RendererApi;

/// <summary>
/// Return value of type returned from calling Eltador_GenerateAssetDistributionSync
/// In a nutshell, this is a collection of transformations to be applied to any place model in a project
/// to realize an asset distribution.
/// </summary>
public readonly struct AssetDistributionResult
{
    public AssetDistributionResult(
        EltadorResult eltadorResult,
        uint[]? placeholderModelIds = null,
        PlaceholderTransformation[]? placeholderTransformations = null)
    {
        // A null id array skips the check entirely, so transformations passed without ids are
        // dropped; a non-null id array must match the transformation count exactly, with a null
        // transformation array counting as zero.
        if (placeholderModelIds != null && placeholderModelIds.Length != (placeholderTransformations?.Length ?? 0))
            throw new ArgumentException(
                "The number of provided model ids does not match the number of provided instance params.");

        EltadorResult = eltadorResult;

        // Pairs are built in index order, so item i combines id i with transformation i; with no
        // ids the sequence is empty rather than null.
        var items = new List<AssetDistributionItem>();
        if (placeholderModelIds != null)
            for (var i = 0; i < placeholderModelIds.Length; ++i)
                items.Add(new AssetDistributionItem(placeholderModelIds[i], placeholderTransformations[i]));
        Items = items;
    }

    public EltadorResult EltadorResult { get; }
    public IEnumerable<AssetDistributionItem> Items { get; }
}

/// <summary>
/// One placement: the model id and the transformation applied to that model.
/// </summary>
public readonly struct AssetDistributionItem
{
    public uint ModelId { get; }
    public PlaceholderTransformation Transformation { get; }

    public AssetDistributionItem(uint modelId, PlaceholderTransformation transformation)
    {
        ModelId = modelId;
        Transformation = transformation;
    }
}

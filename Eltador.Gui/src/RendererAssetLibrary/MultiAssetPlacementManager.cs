/*
 * Tracks which asset variants are chosen for multi-placement, keyed by variant Guid, in one
 * dictionary that every method reads or writes. Only a replacement of an already tracked variant
 * raises VariantsReplaced; adding, removing and clearing raise nothing.
 */
using Eltador.Gui.Assets;

namespace Eltador.Gui.RendererAssetLibrary;

public class MultiAssetPlacementManager : IMultiAssetPlacementManager
{
    public event System.EventHandler<MultiPlacementVariantReplacedEventArgs>? VariantsReplaced;
    
    /// <summary>
    /// Overwrites any existing entry for the same id instead of throwing on a duplicate.
    /// </summary>
    public void AddVariant(System.Guid variantId, VariantViewModel variant)
    {
        _variants[variantId] = variant;
    }

    public void Clear()
    {
        _variants.Clear();
    }

    /// <summary>
    /// Returns null for ids that are not tracked, so the indexer below cannot throw.
    /// </summary>
    public VariantViewModel? GetVariant(System.Guid variantId)
    {
        if (!IsSelectedForMultiPlacement(variantId)) {
            return null;
        }
        
        return _variants[variantId];
    }
    
    public bool IsSelectedForMultiPlacement(System.Guid variantId)
    {
        return _variants.ContainsKey(variantId);
    }

    public void RemoveVariant(System.Guid variantId)
    {
        _variants.Remove(variantId);
    }

    /// <summary>
    /// Returns false without storing or raising anything when the id is untracked.
    /// </summary>
    public bool ReplaceVariant(System.Guid variantId, VariantViewModel variant)
    {
        if (!IsSelectedForMultiPlacement(variantId)) {
            return false;
        }

        AddVariant(variantId, variant);
        VariantsReplaced?.Invoke(this, new MultiPlacementVariantReplacedEventArgs(variantId, variant));
        return true;
    }

    private readonly System.Collections.Generic.Dictionary<System.Guid, VariantViewModel> _variants = new();
}

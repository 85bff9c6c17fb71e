/*
 * Holds the variants chosen for multi-placement, keyed by variant Guid. GetVariant can return
 * null, ReplaceVariant reports success as a bool, and VariantsReplaced carries replacement events
 * to listeners.
 */
using Eltador.Gui.Assets;

namespace Eltador.Gui.RendererAssetLibrary;

/// <summary>
/// The variants chosen for placing several assets at once.
/// </summary>
public interface IMultiAssetPlacementManager
{
    event System.EventHandler<MultiPlacementVariantReplacedEventArgs>? VariantsReplaced;

    void AddVariant(System.Guid variantId, VariantViewModel variant);

    void Clear();

    VariantViewModel? GetVariant(System.Guid variantId);

    bool IsSelectedForMultiPlacement(System.Guid variantId);

    void RemoveVariant(System.Guid variantId);

    bool ReplaceVariant(System.Guid variantId, VariantViewModel variant);
}

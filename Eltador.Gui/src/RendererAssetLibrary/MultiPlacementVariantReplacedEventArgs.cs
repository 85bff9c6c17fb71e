/*
 * Event data carrying the id and the new view model of a replaced multi-placement variant.
 */
using Eltador.Gui.Assets;

namespace Eltador.Gui.RendererAssetLibrary;

public class MultiPlacementVariantReplacedEventArgs : System.EventArgs
{
    public System.Guid VariantId { get; }
    public VariantViewModel Variant { get; }

    public MultiPlacementVariantReplacedEventArgs(System.Guid variantId, VariantViewModel variant)
    {
        VariantId = variantId;
        Variant = variant;
    }
}

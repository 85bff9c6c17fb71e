/*
 * Describes one placement mode choice with its display text and default flag.
 */
using Eltador.Assets.Placement;

namespace Eltador.Gui.Assets
{
    public class AssetPlacementModeViewModel
    {
        public AssetPlacementMode Value { get; set; }
        public string Text { get; set; }
        public bool IsDefault { get; set; }
    }
}

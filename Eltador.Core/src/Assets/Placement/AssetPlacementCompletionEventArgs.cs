using System;

namespace Eltador.Assets.Placement
{
    /// <summary>
    /// Raised when an asset placement ends.
    /// </summary>
    public class AssetPlacementCompletionEventArgs : EventArgs
    {
        /// <summary>Whether the asset selection is to be shown again.</summary>
        public bool ReturnToAssetSelection { get; }

        /// <summary>Whether the placement mode has already been left.</summary>
        public bool HasLeftPlacementMode { get; }

        public AssetPlacementCompletionEventArgs(bool returnToAssetSelection, bool hasLeftPlacementMode)
        {
            ReturnToAssetSelection = returnToAssetSelection;
            HasLeftPlacementMode = hasLeftPlacementMode;
        }
    }
}

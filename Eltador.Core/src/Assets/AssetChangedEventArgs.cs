using System;

namespace Eltador.Assets
{
    /// <summary>
    /// Args holding info about a changed asset.
    /// </summary>
    public class AssetChangedEventArgs : EventArgs
    {
        /// <summary>The source of the changed asset.</summary>
        public Cad.Assets.AssetSourceType Source { get; }

        /// <summary>The id of the changed asset.</summary>
        public Guid AssetId { get; }

        /// <summary>Constructor</summary>
        public AssetChangedEventArgs(Cad.Assets.AssetSourceType source, Guid assetId)
        {
            // Both values are fixed at construction so handlers see a consistent pair.
            Source = source;
            AssetId = assetId;
        }
    }
}

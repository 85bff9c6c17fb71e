using System;

namespace Eltador.Assets
{
    using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

    /// <summary>
    /// Args holding info about a changed asset.
    /// </summary>
    public class AssetChangedEventArgs : EventArgs
    {
        /// <summary>The source of the changed asset.</summary>
        public AssetSourceType Source { get; }

        /// <summary>The id of the changed asset.</summary>
        public Guid AssetId { get; }

        /// <summary>Constructor</summary>
        public AssetChangedEventArgs(AssetSourceType source, Guid assetId)
        {
            // Both values are fixed at construction so handlers see a consistent pair.
            Source = source;
            AssetId = assetId;
        }
    }
}

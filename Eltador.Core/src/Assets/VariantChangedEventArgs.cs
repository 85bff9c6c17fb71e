using System;

namespace Eltador.Assets
{
    /// <summary>
    /// Args naming a variant whose state (e.g. its favourite state) has changed.
    /// </summary>
    public class VariantChangedEventArgs : EventArgs
    {
        /// <summary>The source of the changed variant.</summary>
        public Cad.Assets.AssetSourceType Source { get; }

        /// <summary>The id of the changed variant.</summary>
        public Guid VariantId { get; }

        public VariantChangedEventArgs(Cad.Assets.AssetSourceType source, Guid variantId)
        {
            Source = source;
            VariantId = variantId;
        }
    }
}

using System;
using Eltador.AssetDeployment.Dtos.Legacy;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// One asset of the library with its variants, as shown in the library and in the selection panel.
    /// </summary>
    public class AssetViewModel : ObservableObject
    {
        public Guid AssetId { get; init; }

        public int Revision { get; init; }

        public AssetSourceType Source { get; init; }

        public string Name { get; init; }

        public string Description { get; init; }

        /// <summary>
        /// A deprecated asset can still be shown but no longer edited.
        /// </summary>
        public AssetState State { get; init; }

        /// <summary>
        /// The variants in their display order.
        /// </summary>
        public VariantViewModel[] Variants { get; init; }
    }
}

/*
 * A sent model that also records the asset variant, source and customizations it came from. The
 * implicit conversion turns those three values into an AssetModelKey.
 */
using Eltador.Cad.Assets;
using Eltador.Renderer;
using System;

namespace Eltador.WorldTransfer
{
    public class SentAssetModel : SentModel
    {
        public Guid VariantId { get; init; }
        public AssetSourceType Source { get; init; }
        public string Customizations { get; init; }

        public static implicit operator AssetModelKey(SentAssetModel model) => new(model.VariantId, model.Source, model.Customizations);
    }
}

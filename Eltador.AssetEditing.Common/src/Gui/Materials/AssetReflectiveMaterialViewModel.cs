/*
 * Maps the reflective settings (roughness, metallic and specular) plus the roughness texture slot
 * between an ExchangeableMaterial and the editor. Loading writes the serialized values and hands
 * the texture to AssetTextureSlotLoader. Updating reads the active values as floats and asks the
 * same loader for the texture.
 */
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.Materials;
using Eltador.Gui.Materials.Textures;
using Eltador.EltadorSettings;
using GlmSharp;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
    public class AssetReflectiveMaterialViewModel : ReflectiveMaterialViewModel, IAssetMaterialViewModel
    {
        private readonly RoughnessTextureSlot _roughnessTextureSlot;

        private readonly AssetTextureSlotLoader _textureSlotLoader;

        public AssetReflectiveMaterialViewModel(RoughnessTextureSlot roughnessTextureSlot,
            AssetTextureSlotLoader textureSlotLoader) : base(roughnessTextureSlot)
        {
            _roughnessTextureSlot = roughnessTextureSlot;
            _textureSlotLoader = textureSlotLoader;
        }

        /// <summary>
        /// Exposes the base IsEnabled setting through the interface; the editor calls
        /// UpdateExchangeableMaterial only while it is on.
        /// </summary>
        ICurrentSingleSetting<bool> IAssetMaterialViewModel.IsEnabled => IsEnabled;

        public void LoadFromExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
        {
            Roughness.SerializedValue = exchangeableMaterial.Roughness;
            Metallic.SerializedValue = exchangeableMaterial.Metallic;
            Specular.SerializedValue = exchangeableMaterial.Specular;

            _textureSlotLoader.LoadFromExchangeableMaterialTexture(_roughnessTextureSlot, exchangeableMaterial);
        }

        public void UpdateExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
        {
            exchangeableMaterial.Roughness = (float) Roughness.ActiveValue;
            exchangeableMaterial.Metallic = (float) Metallic.ActiveValue;
            exchangeableMaterial.Specular = (float) Specular.ActiveValue;

            // A disabled roughness slot sets RoughnessTexture to null, so the written material has
            // no roughness texture.
            if (_textureSlotLoader.TryGetExchangeableMaterialTextureFromSlot(_roughnessTextureSlot, out var texture))
            {
                exchangeableMaterial.RoughnessTexture = texture;
                return;
            }

            exchangeableMaterial.RoughnessTexture = null;
        }
    }
}

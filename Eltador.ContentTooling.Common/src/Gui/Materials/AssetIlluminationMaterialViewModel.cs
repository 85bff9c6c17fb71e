using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.Materials;
using System.Windows.Media;
using ICurrentSingleSetting = Eltador.EltadorSettings.ICurrentSingleSetting<bool>;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
    /// <summary>
    /// Asset-specific view model to handle Illumination.
    /// </summary>
    public class AssetIlluminationMaterialViewModel : IlluminationMaterialViewModel, IAssetMaterialViewModel
    {
        /// <summary>
        /// A material self-illuminates when it has an emissive strength above zero.
        /// </summary>
        public static bool MaterialHasSelfIllumination(ExchangeableMaterial material)
        {
            return material.EmissiveStrength > 0;
        }

        /// <summary>
        /// Load the settings from an exchangeable material.
        /// </summary>
        /// <remarks>
        /// This is specifically based on the EXM format.
        /// </remarks>
        /// <param name="exchangeableMaterial">The exchangeable material.</param>
        public void LoadFromExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
        {
            EmissiveStrength.SerializedValue = exchangeableMaterial.EmissiveStrength;

            // The colour is taken only when exactly three channels are given; a null or wrongly
            // sized array leaves the current colour unchanged, while the strength above is still
            // loaded.
            if (exchangeableMaterial.EmissiveColor?.Length == 3)
            {
                // Channels are read as linear scRGB values with alpha fixed at 1, which matches
                // the ScR, ScG and ScB values written back, so no sRGB conversion happens in
                // either direction.
                EmissiveColor.SerializedValue = Color.FromScRgb(1, exchangeableMaterial.EmissiveColor[0],
                    exchangeableMaterial.EmissiveColor[1], exchangeableMaterial.EmissiveColor[2]);
            }
        }

        /// <summary>
        /// Update the exchangeable material based on the current illumination settings.
        /// </summary>
        /// <param name="exchangeableMaterial">The exchangeable material.</param>
        public void UpdateExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
        {
            exchangeableMaterial.EmissiveStrength = (float)EmissiveStrength.ActiveValue;
            // Alpha is dropped on write back, giving the same three-channel array that loading
            // expects.
            exchangeableMaterial.EmissiveColor = new float[]
                { EmissiveColor.ActiveValue.ScR, EmissiveColor.ActiveValue.ScG, EmissiveColor.ActiveValue.ScB };
        }

        /// <summary>
        /// Gets a value indicating whether the illumination should be enabled.
        /// </summary>
        ICurrentSingleSetting IAssetMaterialViewModel.IsEnabled => IsEnabled;
    }
}

using System.Linq;
using Eltador.EltadorSettings;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.Materials;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
    /// <summary>
    /// Asset-specific view model to handle grass.
    /// </summary>
    public class AssetGrassMaterialViewModel : GrassMaterialViewModel, IAssetMaterialViewModel
    {
        /// <summary>
        /// Load the settings from an exchangeable material.
        /// </summary>
        /// <remarks>
        /// This is specifically based on the EXM format.
        /// </remarks>
        /// <param name="exchangeableMaterial">The exchangeable material.</param>
        public void LoadFromExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
        {
            // The description may carry no grass block at all; in that case the method returns and
            // the current settings are kept as they were.
            ExchangeableGrassParameters grassParameters = exchangeableMaterial.GrassParameters;
            if (grassParameters == null)
            {
                return;
            }

            // Values are loaded through SerializedValue, while the update path reads ActiveValue,
            // so a load and a later write back go through different members of each setting.
            Height.SerializedValue = grassParameters.GrassHeight;
            HeightVariation.SerializedValue = grassParameters.GrassHeightVariation;
        }

        /// <summary>
        /// Update the exchangeable material based on the current grass settings.
        /// </summary>
        /// <param name="exchangeableMaterial">The exchangeable material.</param>
        public void UpdateExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
        {
            // A new parameter block replaces any existing one, so grass fields not set here are
            // lost on write back.
            exchangeableMaterial.GrassParameters =
                new ExchangeableGrassParameters
                {
                    GrassHeight = (float)Height.ActiveValue, GrassHeightVariation = (float)HeightVariation.ActiveValue,
                };
        }

        /// <summary>
        /// Gets a value indicating whether the grass should be enabled.
        /// </summary>
        ICurrentSingleSetting<bool> IAssetMaterialViewModel.IsEnabled => IsEnabled;
    }
}

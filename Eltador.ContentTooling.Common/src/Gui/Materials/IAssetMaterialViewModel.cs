/*
 * Declares a view model contract that loads its state from an ExchangeableMaterial, writes that
 * state back into one passed in, and exposes an enabled setting.
 */
using Eltador.EltadorSettings;
using Eltador.FileFormats.ExchangeableMaterials;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
    public interface IAssetMaterialViewModel
    {
        void LoadFromExchangeableMaterial(ExchangeableMaterial exchangeableMaterial);

        void UpdateExchangeableMaterial(ExchangeableMaterial exchangeableMaterial);

        ICurrentSingleSetting<bool> IsEnabled { get; }
    }
}

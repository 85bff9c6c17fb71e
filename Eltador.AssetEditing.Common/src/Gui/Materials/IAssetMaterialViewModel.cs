/*
 * Declares a material view model that loads its state from an exchangeable material and writes its
 * edits back into one.
 */
using Eltador.ExchangeableMaterials;
using JetBrains.Annotations;

namespace Eltador.AssetEditing.Common.Gui.Materials
{
    public interface IAssetMaterialViewModel
    {
        void LoadFromExchangeableMaterial(ExchangeableMaterial exchangeableMaterial);
        void UpdateExchangeableMaterial(ExchangeableMaterial exchangeableMaterial);

        /// <summary>
        /// Annotated never null, so callers can read the enabled flag without a null check.
        /// </summary>
        [NotNull]
        IObservableProperty<bool> IsEnabled { get; }
    }
}

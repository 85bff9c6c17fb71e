using System.Collections.Generic;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// Defines methods for accessing asset placement mode view models.
    /// </summary>
    public interface IAssetPlacementModeViewModelProvider
    {
        /// <summary>
        /// Attempts to retrieve the view models.
        /// </summary>
        /// <param name="viewModels">An <see cref="IList{T}"/> containing view models or null if it was not possible.</param>
        /// <returns><c>true</c> if able to retrieve the view models, otherwise <c>false </c>. </returns>
        bool TryGetPlacementModeViewModels(out IList<AssetPlacementModeViewModel> viewModels);
    }
}

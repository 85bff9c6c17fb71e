using System;
using System.Linq;
using System.Threading.Tasks;
using Eltador.RendererAssetLibrary;

namespace Eltador.Gui.RendererAssetLibrary
{
    /// <summary>
    /// The Apply and Discard commands of the asset placement panel over the pending asset changes of the renderer window.
    /// </summary>
    public class AssetPlacementUiCommands
    {
        private readonly RendererAssetInteractionController _rendererAssetInteractionController;

        public AssetPlacementUiCommands(RendererAssetInteractionController rendererAssetInteractionController)
        {
            _rendererAssetInteractionController = rendererAssetInteractionController;
        }

        /// <summary>
        /// Sends all pending changes to the document; throws when any of them failed, so the panel reports it.
        /// </summary>
        public async Task SaveAsync()
        {
            var failed = await _rendererAssetInteractionController.ApplyChangesAsync(null, _rendererAssetInteractionController.PendingChanges.ToArray());
            if (failed.Count > 0)
            {
                throw new InvalidOperationException($"{failed.Count} asset changes could not be applied.");
            }
        }

        public void Discard()
        {
            _rendererAssetInteractionController.DiscardChanges();
        }
    }
}

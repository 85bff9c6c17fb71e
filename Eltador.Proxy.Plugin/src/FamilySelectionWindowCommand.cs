/*
 * Answers asset-to-family link requests by showing the family selection window and writing the
 * chosen family back into the event arguments.
 */
using System.Threading.Tasks;
using Eltador.Cad.Assets;
using Eltador.Proxy.Plugin.Gui;

namespace Eltador.Proxy.Plugin
{
    public class FamilySelectionWindowCommand
    {
        private readonly RevitFamilySelectionWindowFactory _windowFactory;

        public FamilySelectionWindowCommand(ICadAssets assets, RevitFamilySelectionWindowFactory windowFactory)
        {
            _windowFactory = windowFactory;
            // The dialog runs as a task handed to the event arguments rather than being awaited
            // inside the handler.
            assets.LinkAssetToFamilyRequested += (sender, e) => e.AddAwaitedTask(OnFamilySelectionRequestedAsync(e));
        }

        private async Task OnFamilySelectionRequestedAsync(LinkAssetToFamilyEventArgs e)
        {
            e.SelectedFamily = await _windowFactory.ShowAsync(e.AvailableFamilies);
        }
    }
}

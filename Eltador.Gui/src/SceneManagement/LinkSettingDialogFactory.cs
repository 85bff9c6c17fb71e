/*
 * Shows a modal dialog for choosing the settings source linked to a scene, and reports the user's
 * choice. ShowDialog builds per-document settings and views providers from the injected factories.
 * It looks up the scene's view data and hands both to a fresh view model. It then creates the
 * window through the base factory, owned by the window that invoked the interaction. Only a
 * confirmed dialog yields a selection; every other outcome returns false with a null source.
 */
using Eltador.EltadorSettings;
using Eltador.EltadorViews;
using Eltador.Gui.WindowManagement;
using Eltador.Interaction;

namespace Eltador.Gui.SceneManagement
{
    public class LinkSettingDialogFactory : WindowFactoryBase<LinkSettingDialog>
    {
        
        private readonly EmbeddedSettingsProviderFactory _embeddedSettingsProviderFactory;
        private readonly EmbeddedEltadorViewsProviderFactory _embeddedEltadorViewsProviderFactory;
        private readonly IInteractionProvider _interactionProvider;
        private readonly IWindowService _windowService;

        public LinkSettingDialogFactory(EmbeddedSettingsProviderFactory embeddedSettingsProviderFactory,
            EmbeddedEltadorViewsProviderFactory embeddedEltadorViewsProviderFactory,
            IInteractionProvider interactionProvider, IWindowService windowService)
        {
            _embeddedSettingsProviderFactory = embeddedSettingsProviderFactory;
            _embeddedEltadorViewsProviderFactory = embeddedEltadorViewsProviderFactory;
            _interactionProvider = interactionProvider;
            _windowService = windowService;
        }

        public bool ShowDialog(ISceneReference scene, IDocumentInfo documentInfo,
            out LinkSettingsSource selectedSettingsSource)
        {
            // Providers are created per call from documentInfo, so each dialog reads the settings
            // and views embedded in that document.
            var settingsProviderFactory = _embeddedSettingsProviderFactory.CreateForDocument(documentInfo);
            var eltadorViewsProvider =
                _embeddedEltadorViewsProviderFactory.CreateForDocument(documentInfo);
            var eltadorViewData = eltadorViewsProvider.FindSceneView(scene);
            var viewModel =
                new LinkSettingDialogViewModel(eltadorViewData, settingsProviderFactory);
            // The owner is resolved before Create so the initializer below can attach and align
            // the new window to it.
            var ownerWindowRecord = _windowService.GetInvokerWindow(_interactionProvider);
            var window = Create(x =>
            {
                x.DataContext = viewModel;
                x.SetOwnerByWindowRecord(ownerWindowRecord);
                x.AlignToOwner(20, 20);
            });

            // Window.ShowDialog returns bool?; false and null, such as closing without confirming,
            // both fall through to the null result.
            if (window.ShowDialog() == true)
            {
                // Read after the dialog closes, so it holds whatever the user last selected, or
                // the initial selection if they never changed it.
                selectedSettingsSource = viewModel.SelectedSetting;
                return true;
            }

            selectedSettingsSource = null;
            return false;
        }
    }
}

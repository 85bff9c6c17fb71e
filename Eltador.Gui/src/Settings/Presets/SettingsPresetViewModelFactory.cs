/*
 * Builds preset view models. It holds the shared services once, so that every
 * SettingsPresetViewModel and DefaultSettingsPresetViewModel it creates gets the same provider
 * factory, data provider, interaction service, capture state and logger.
 */
using Eltador.EltadorSettings;

namespace Eltador.Gui.Settings.Presets
{
    public class SettingsPresetViewModelFactory
    {
        private readonly IEmbeddedSettingsProviderFactory _embeddedSettingsProviderFactory;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly IInteractionService _interactionProvider;
        private readonly IModelState _captureState;
        private readonly Logging.ILogger _logger;

        /// <summary>
        /// Stores each dependency as given, with no null checks; the services are only used later,
        /// when a view model is created.
        /// </summary>
        public SettingsPresetViewModelFactory(IEmbeddedSettingsProviderFactory embeddedSettingsProviderFactory, 
                                              ISettingsDataProvider            settingsDataProvider,
                                              IInteractionService            interactionProvider,
                                              IModelState                      captureState,
                                              Logging.ILogger                logger)
        {
            _embeddedSettingsProviderFactory = embeddedSettingsProviderFactory;
            _settingsDataProvider            = settingsDataProvider;
            _interactionProvider             = interactionProvider;
            _captureState                    = captureState;
            _logger                          = logger;
        }

        /// <summary>
        /// Returns a new instance on every call and caches nothing, so two calls for the same
        /// identifier give two separate view models.
        /// </summary>
        public SettingsPresetViewModel CreateViewModel(IIdentifierAtDocument identifier, string name)
        {
            return new SettingsPresetViewModel(identifier, name, _embeddedSettingsProviderFactory, _settingsDataProvider, _interactionProvider, _captureState, _logger);
        }

        /// <summary>
        /// Unlike CreateViewModel, this takes no identifier or name; the default preset's view
        /// model receives only the shared services.
        /// </summary>
        public DefaultSettingsPresetViewModel CreateDefaultViewModel()
        {
            return new DefaultSettingsPresetViewModel(_embeddedSettingsProviderFactory, _settingsDataProvider, _interactionProvider, _captureState, _logger);
        }
    }
}

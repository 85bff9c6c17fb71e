/*
 * Creates a SceneViewModel for a CAD scene and passes it the settings linker, settings interaction
 * service and logger this factory received at construction. The aggregator calls BuildViewModel
 * for every scene that passes its filter on each rebuild, so a rebuild produces new view model
 * instances rather than reusing earlier ones.
 */
namespace Eltador.Gui.SceneManagement
{
    using Bim;
    using Cad.Abstractions;
    using Gui.SceneManagement.Abstractions.Linking;

    public class SceneViewModelFactory
    {
        private readonly ISceneSettingsLinker _sceneSettingsLinker;
        private readonly ISceneSettingsInteractionService _sceneSettingsInteractionService;
        private readonly ILogger _logger;

        public SceneViewModelFactory(ISceneSettingsLinker sceneSettingsLinker, ISceneSettingsInteractionService sceneSettingsInteractionService, ILogger logger)
        {
            _sceneSettingsLinker = sceneSettingsLinker;
            _sceneSettingsInteractionService = sceneSettingsInteractionService;
            _logger = logger;
        }

        public SceneViewModel BuildViewModel(ICadScene scene)
        {
            return new SceneViewModel(scene, _sceneSettingsLinker, _sceneSettingsInteractionService, _logger);
        }
    }
}

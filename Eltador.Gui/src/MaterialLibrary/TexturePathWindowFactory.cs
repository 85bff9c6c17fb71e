using System.Windows;
using Eltador.EltadorSettings;

namespace Eltador.Gui.MaterialLibrary
{
    /// <summary>
    /// Asks the user for the folder that textures of imported materials are stored in and keeps
    /// it in the ImportedTexturesPath setting.
    /// </summary>
    public class TexturePathWindowFactory
    {
        private readonly IInteractionProvider _interactionProvider;
        private readonly SettingsDataProvider _settingsDataProvider;

        public TexturePathWindowFactory(IInteractionProvider interactionProvider, SettingsDataProvider settingsDataProvider)
        {
            _interactionProvider = interactionProvider;
            _settingsDataProvider = settingsDataProvider;
        }

        /// <summary>
        /// Before the first import: true once a folder is set, false when the user declined.
        /// </summary>
        public bool PromptForInitialTexturePath(Window owner)
        {
            return ShowDialog(owner);
        }

        /// <summary>
        /// Lets the user change the folder; true when a folder was chosen.
        /// </summary>
        public bool ShowDialog(Window owner)
        {
            var current = _settingsDataProvider.CurrentSettingsData.GetValue<Setting.ImportedTexturesPath, string>();
            var folder = _interactionProvider.RequestFolderReadPath(
                new PathRequest(Localization.MaterialLibrary.ImportTexturePath_Title, current ?? string.Empty));
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }

            _settingsDataProvider.CurrentSettingsData.SetValue<Setting.ImportedTexturesPath, string>(folder);
            return true;
        }
    }
}

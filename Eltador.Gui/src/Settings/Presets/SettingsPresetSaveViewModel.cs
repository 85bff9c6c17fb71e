/*
 * Backs the save dialog. It offers the writable open documents, lists the setting names already
 * stored in the chosen document and validates the entered name. Choosing a document reloads its
 * names through an embedded settings provider. The save command runs only for a non-blank name.
 * Saving under the default preset name is rejected, and an existing name needs a Yes before
 * SettingPresetSaved is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Core.Documents;
using Eltador.EltadorSettings;
using Eltador.Gui.Settings.Presets;

namespace Eltador.Gui.Settings.Presets
{
    public class SettingsPresetSaveViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly IEmbeddedSettingsProviderFactory _embeddedSettingsProviderFactory;
        private readonly IInteractionProvider _interactionProvider;
        private IDocumentDescriptor _selectedOpenDocument;
        private IReadOnlyCollection<string> _settingNamesInSelectedDocument;
        private string _selectedEmbeddedSettingName;

        public SettingsPresetSaveViewModel(IDocumentsProvider documentsProvider,
            IEmbeddedSettingsProviderFactory embeddedSettingsProviderFactory,
            IInteractionProvider interactionProvider)
        {
            _embeddedSettingsProviderFactory = embeddedSettingsProviderFactory;
            _interactionProvider = interactionProvider;
            // Only documents that can be written are offered as save targets.
            var writeableDocuments = documentsProvider.AllDocuments.Where(x => x.CanWrite);
            OpenDocuments = writeableDocuments.ToList();
            // Falls back to the first writable document when the active one is read-only. First
            // throws if no document is writable.
            SelectedOpenDocument = documentsProvider.ActiveDocument.CanWrite
                ? documentsProvider.ActiveDocument
                : OpenDocuments.First();
            // The command is disabled while the name is null, empty or whitespace.
            SaveCurrentSettingCommand = new RelayCommand(_ => SavePreset(),
                _ => !string.IsNullOrWhiteSpace(SelectedEmbeddedSettingName));
        }

        IInteractionProvider IDialogViewModel.InteractionProvider => _interactionProvider;
        public System.Windows.Input.ICommand SaveCurrentSettingCommand { get; }

        public IReadOnlyCollection<IDocumentDescriptor> OpenDocuments { get; }


        public IDocumentDescriptor SelectedOpenDocument
        {
            get { return _selectedOpenDocument; }
            set
            {
                // The names are reloaded on every assignment, including one with the same
                // document.
                SetField(ref _selectedOpenDocument, value);
                var settingsProvider = _embeddedSettingsProviderFactory.CreateForDocument(value);
                SettingNamesInSelectedDocument =
                    settingsProvider.AllMetadata.Select(x => x.Name).ToList();
            }
        }

        /// <summary>
        /// True when more than one writable document exists. A single document leaves no choice to
        /// make.
        /// </summary>
        public bool MultiDocumentEnvironment => OpenDocuments.Count > 1;

        public IReadOnlyCollection<string> SettingNamesInSelectedDocument
        {
            get { return _settingNamesInSelectedDocument; }
            set { SetField(ref _settingNamesInSelectedDocument, value); }
        }

        public string SelectedEmbeddedSettingName
        {
            get { return _selectedEmbeddedSettingName; }
            set { SetField(ref _selectedEmbeddedSettingName, value); }
        }

        private void SavePreset()
        {
            // The default preset name is refused outright, with no option to overwrite.
            if(SelectedEmbeddedSettingName == DefaultSettingsPresetViewModel.DefaultSettingPresetName)
            {
                _interactionProvider.ShowMessage(Localization.VisualSettings.PresetSave_OverwriteDefaultError_Title,
                    Localization.VisualSettings.PresetSave_OverwriteDefaultError_Body, DialogButtons.OK);
                return;
            }
            // Overwriting a name that already exists in the selected document needs a Yes, and No
            // returns without saving.
            if(SettingNamesInSelectedDocument.Contains(SelectedEmbeddedSettingName))
                if(
                    !_interactionProvider.QuestionDialog(Localization.VisualSettings.PresetSave_NameExists_Title,
                        Localization.VisualSettings.PresetSave_NameExists_Overwrite_Body,
                        DialogButtons.YesNo))
                    return;
            // Raised only after both checks pass. SettingsPresetSaveDialog reacts by setting
            // DialogResult to true.
            SettingPresetSaved?.Invoke(this, EventArgs.Empty);
        }

        public EventHandler SettingPresetSaved;
    }
}

/*
 * Represents one settings preset stored in a document and lets the user load, delete or rename it.
 * Each operation asks EmbeddedSettingsProviderFactory for a provider bound to Identifier.Document
 * and then acts on the preset through Identifier.Id. Loading applies the stored payload as a
 * preset through SettingsDataProvider and reports any conflicts. Deleting needs the user's
 * confirmation first. Renaming switches IsInRenameMode on and off and rejects names the document
 * already holds. CanBeLoaded follows CaptureState.IsAvailable.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JetBrains.Annotations;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Base;
using Eltador.Localization;

namespace Eltador.Gui.Settings.Presets
{
    public class SettingsPresetViewModel : ViewModelBase
    {
        #region Constructor

        #region Domain

        protected readonly IEmbeddedSettingsProviderFactory EmbeddedSettingsProviderFactory;
        protected readonly ISettingsDataProvider SettingsDataProvider;
        protected readonly IInteractionService InteractionProvider;
        protected readonly IModelState CaptureState;

        #endregion

        #endregion

        #region Loading & deleting

        /// <summary>
        /// Always true here; because it is virtual, a derived view model can override it to forbid
        /// deletion.
        /// </summary>
        protected virtual bool CanBeDeleted => true;

        #endregion

        #region Properties

        #region Identification

        public IIdentifierAtDocument Identifier { get; }

        private string _name;
        public string Name
        {
            get { return _name; }
            protected set { Set(ref _name, value); }
        }

        #endregion

        #region Operations

        public IAsyncCommand LoadCommand { get; protected set; }
        public IAsyncCommand DeleteCommand { get; protected set; }

        #region Renaming

        private bool _isInRenameMode;
        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set { Set(ref _isInRenameMode, value); }
        }

        public ICommand StartRenameCommand { get; protected set; }
        public ICommand<string> EndRenameCommand { get; protected set; }

        public ICommand AbortRenameCommand { get; protected set; }

        #endregion

        #endregion

        #region Availability

        [UsedImplicitly]
        public bool CanBeLoaded => CaptureState.IsAvailable;

        /// <summary>
        /// CanBeLoaded is computed from CaptureState and has no backing field, so bindings only see
        /// it change when this handler raises the notification by hand.
        /// </summary>
        private void OnCaptureStateAvailabilityChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CanBeLoaded));
        }

        #endregion

        #endregion

        #region Methods

        private Task LoadAsync()
        {
            // If no preset exists under Identifier.Id any more, loading ends quietly with no
            // settings applied and no message.
            if (!EmbeddedSettingsProviderFactory.CreateForDocument(Identifier.Document).TryGetPayload(Identifier.Id, out var embeddedSettingsData))
            {
                return Task.FromResult(true);
            }

            // The conflicts are shown under the name stored with the payload, which may differ
            // from Name.
            var conflicts = SettingsDataProvider.LoadPayload(embeddedSettingsData.Payload, SettingsType.Preset);
            LoadSettingsDialogHelper.DisplayConflictsToUserIfAny(InteractionProvider, conflicts, embeddedSettingsData.Name);
            return Task.FromResult(true);
        }

        private async Task DeleteAsync()
        {
            // Nothing is removed unless the user answers yes; the confirmation text has the
            // current Name formatted into it.
            if (InteractionProvider.YesNo(Localization.VisualSettings.DeletePreset_Title,
                                          string.Format(Localization.VisualSettings.DeletePreset_Body, Name)))
            {
                await EmbeddedSettingsProviderFactory
                     .CreateForDocument(Identifier.Document)
                     .DeleteAsync(Identifier.Id);
            }
        }

        private void StartRenaming()
        {
            IsInRenameMode = true;
        }

        private void AbortRenaming()
        {
            IsInRenameMode = false;
        }

        private async Task RenameAsync(string newName)
        {
            // Submitting the unchanged name just leaves rename mode, with no call to the provider.
            if (newName == Name)
            {
                IsInRenameMode = false;
                return;
            }

            var embeddedSettingsProvider = EmbeddedSettingsProviderFactory.CreateForDocument(Identifier.Document);

            // On a name clash the method returns with IsInRenameMode still true, so the user can
            // type another name.
            if (embeddedSettingsProvider.ContainsName(newName))
            {
                InteractionProvider.Warning(Localization.VisualSettings.PresetSave_NameExists_Title,
                                            Localization.VisualSettings.PresetSave_NameExists_Reject_Body);
                return;
            }

            // Rename mode ends only after the provider's rename completes; Name itself is not
            // assigned in this method.
            await embeddedSettingsProvider.RenameAsync(Identifier.Id, newName);
            IsInRenameMode = false;
        }

        #endregion
    }
}

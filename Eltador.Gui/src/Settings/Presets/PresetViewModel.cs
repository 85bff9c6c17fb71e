using System;
using Eltador.EltadorSettings;

namespace Eltador.Gui.Settings.Presets
{
    /// <summary>
    /// One visual preset in the <see cref="PresetsPanel"/>. While it is renamed its <see cref="Name"/> follows the typed
    /// text; <see cref="Reset"/> brings back the name it had before.
    /// </summary>
    public class PresetViewModel : ViewModelBase
    {
        private string _name;
        private string _nameBeforeRenaming;

        public Guid Id { get; }

        public PresetsPanelViewModel PanelViewModel { get; }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }

        public bool IsRenaming { get; private set; }

        public PresetViewModel(PresetReference preset, PresetsPanelViewModel panelViewModel)
        {
            Id = preset.Id;
            _name = preset.Name;
            PanelViewModel = panelViewModel;
        }

        public void BeginRenaming()
        {
            _nameBeforeRenaming = Name;
            IsRenaming = true;
            PanelViewModel?.BeginPresetModificationOperation();
        }

        public void EndRenaming()
        {
            IsRenaming = false;
            PanelViewModel?.EndPresetModificationOperation();
        }

        public void Reset()
        {
            if (IsRenaming)
            {
                Name = _nameBeforeRenaming;
            }

            EndRenaming();
        }
    }
}

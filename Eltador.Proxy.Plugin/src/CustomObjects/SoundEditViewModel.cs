/*
 * Edits a Sound custom object through four settings: volume, the full-volume and zero-volume
 * distances, and the file path. Whenever one of them changes, EditedObject is rebuilt from all
 * four. Initialize detaches the change handlers, copies the sound's values into the settings, then
 * reattaches them, so loading never writes an object back. The two distance handlers keep the
 * full-volume distance no greater than the zero-volume distance by adjusting the other setting.
 * LoadSoundFileCommand lets the user pick a file, which enters through the path setting.
 */
using System.ComponentModel;
using System.Windows.Input;
using Eltador.Auralization;
using Eltador.Cad.CustomObjects;
using Eltador.EltadorSettings;
using Eltador.Gui;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    public class SoundEditViewModel : CustomObjectEditViewModelBase<Sound>
    {
        private readonly SoundFileSelector _soundFileSelector;

        public ICurrentSingleSetting<double> Volume { get; } = new DummySetting<double>();
        public ICurrentSingleSetting<double> DistanceAtFullVolume { get; } = new DummySetting<double>();
        public ICurrentSingleSetting<double> DistanceAtZeroVolume { get; } = new DummySetting<double>();
        public ICurrentSingleSetting<string> SoundFileFullPath { get; } = new DummySetting<string>();

        public SoundEditViewModel(SoundFileSelector soundFileSelector)
        {
            _soundFileSelector = soundFileSelector;
            // The command can always execute.
            LoadSoundFileCommand = new RelayCommand(_ => LoadSoundFile(), _ => true);
        }

        public ICommand LoadSoundFileCommand { get; }

        public override void Initialize(Sound customObject, bool canEnterEditTool)
        {
            base.Initialize(customObject, canEnterEditTool);
            
            // Unregistering first also prevents handlers from being added twice when Initialize
            // runs again on the same view model.
            UnregisterSettingsObservers();
            Volume.ActiveValue = customObject.Volume;
            DistanceAtFullVolume.ActiveValue = customObject.DistanceAtFullVolume;
            DistanceAtZeroVolume.ActiveValue = customObject.DistanceAtZeroVolume;
            SoundFileFullPath.ActiveValue = customObject.SoundFilepath;
            RegisterSettingsObservers();
        }

        private void RegisterSettingsObservers()
        {
            Volume.PropertyChanged += OnVolumeChanged;
            DistanceAtFullVolume.PropertyChanged += OnDistanceAtFullVolumeChanged;
            DistanceAtZeroVolume.PropertyChanged += OnDistanceAtZeroVolumeChanged;
            SoundFileFullPath.PropertyChanged += OnSoundFilePathChanged;
        }

        private void UnregisterSettingsObservers()
        {
            Volume.PropertyChanged -= OnVolumeChanged;
            DistanceAtFullVolume.PropertyChanged -= OnDistanceAtFullVolumeChanged;
            DistanceAtZeroVolume.PropertyChanged -= OnDistanceAtZeroVolumeChanged;
            SoundFileFullPath.PropertyChanged -= OnSoundFilePathChanged;
        }

        private void OnVolumeChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateCustomObject();
        }

        private void OnSoundFilePathChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateCustomObject();
        }

        private void OnDistanceAtFullVolumeChanged(object sender, PropertyChangedEventArgs e)
        {
            // Example: full set to 10 while zero is 5 raises zero to 10. The zero-distance
            // handler, reached through that setting's change event, then finds 10 not below 10 and
            // calls UpdateCustomObject, so the object is rebuilt once from the corrected pair.
            if (DistanceAtFullVolume.ActiveValue > DistanceAtZeroVolume.ActiveValue)
            {
                DistanceAtZeroVolume.ActiveValue = DistanceAtFullVolume.ActiveValue;
            }
            else
            {
                UpdateCustomObject();
            }
        }

        private void OnDistanceAtZeroVolumeChanged(object sender, PropertyChangedEventArgs e)
        {
            // This is the mirror rule: lowering zero below full pulls full down to match, and the
            // full-distance handler then completes the update.
            if (DistanceAtZeroVolume.ActiveValue < DistanceAtFullVolume.ActiveValue)
            {
                DistanceAtFullVolume.ActiveValue = DistanceAtZeroVolume.ActiveValue;
            }
            else
            {
                UpdateCustomObject();
            }
        }

        private void UpdateCustomObject()
        {
            EditedObject = new Sound
            {
                Volume = Volume.ActiveValue,
                DistanceAtFullVolume = DistanceAtFullVolume.ActiveValue,
                DistanceAtZeroVolume = DistanceAtZeroVolume.ActiveValue,
                SoundFilepath = SoundFileFullPath.ActiveValue
            };
        }

        private void LoadSoundFile()
        {
            // The current file path is passed as the dialog's starting location.
            var initialDirectory = EditedObject.SoundFilepath;
            var selectedSoundFilepath = _soundFileSelector.ShowOpenSoundFileDialog(initialDirectory);
            // A null or empty result means nothing was chosen, and the path stays unchanged.
            if (!string.IsNullOrEmpty(selectedSoundFilepath))
            {
                // Through the path setting's change handler, this rebuilds EditedObject with the
                // new file.
                SoundFileFullPath.ActiveValue = selectedSoundFilepath;
            }
        }
    }
}

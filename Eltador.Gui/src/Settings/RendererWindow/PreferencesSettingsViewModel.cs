/*
 * Exposes two boolean settings taken from the current settings data, along with the auralization
 * logic. It keeps RenderSoundSources locked while auralization is disabled. The constructor calls
 * the handler once so the lock is correct before any change event arrives.
 */
using System;
using System.ComponentModel;
using Eltador.Auralization;
using Eltador.EltadorSettings;

namespace Eltador.Gui.Settings.RendererWindow {
	public class PreferencesSettingsViewModel : ObservableObject {
		public IAuralizationLogic AuralizationLogic { get; }
		public ICurrentSingleSetting<bool> RenderSoundSources { get; }
		public ICurrentSingleSetting<bool> KeepEltadorWindowTopmost { get; }

		public PreferencesSettingsViewModel(IAuralizationLogic auralizationLogic, SettingsDataProvider settingsDataProvider) {
			RenderSoundSources = SettingsPropertyCreator.CreateProperty<Setting.RenderSoundSources, bool>(settingsDataProvider.CurrentSettingsData);
			KeepEltadorWindowTopmost = SettingsPropertyCreator.CreateProperty<Setting.KeepEltadorWindowTopmost, bool>(settingsDataProvider.CurrentSettingsData);

			AuralizationLogic = auralizationLogic;

			// The empty property name subscribes to changes of every property. The weak event
			// manager does not keep this view model alive through the logic object.
			PropertyChangedEventManager.AddHandler(auralizationLogic, AuralizationLogic_OnPropertyChanged, string.Empty);

			AuralizationLogic_OnPropertyChanged(auralizationLogic, EventArgs.Empty);
		}

		private void AuralizationLogic_OnPropertyChanged(object sender, EventArgs e)
		{
			// When IsAuralizationEnabled is false, the setting is locked; once it turns true, the
			// setting unlocks.
			RenderSoundSources.SetLockedState(!AuralizationLogic.IsAuralizationEnabled);
		}
	}
}

/*
 * Preset entry for the built-in default settings that can never be deleted; loading applies the
 * defaults synchronously, shows any conflicts to the user and returns an already completed task.
 */
using System.Threading.Tasks;
using Eltador.Localization;

namespace Eltador.Gui.Settings.Presets
{
	public class DefaultSettingsPresetViewModel : SettingsPresetViewModel
	{
		protected override bool CanBeDeleted => false;

		public static string DefaultSettingPresetName { get; } = VisualSettings.Preset_Defaults_Name;

		private Task LoadAsync()
		{
			var conflicts = SettingsDataProvider.ApplyDefaultSettings();
			LoadSettingsDialogHelper.DisplayConflictsToUserIfAny(InteractionProvider, conflicts, "Default");
			return Task.FromResult(true);
		}

		private bool DeleteCanExecute(object obj)
		{
			return CaptureState.IsAvailable;
		}
	}
}

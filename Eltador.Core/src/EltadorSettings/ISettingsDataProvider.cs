using System;
using System.Collections.Generic;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Defines a safe mechanism to store know about and access a <see cref="SettingsData"/> instance.
	/// </summary>
	public interface ISettingsDataProvider
	{
		/// <summary>
		/// Gets the observable <see cref="SettingsData"/> currently used to store information.
		/// </summary>
		ObservableSettingsData CurrentSettingsData { get; }

		/// <summary>
		/// Raised whenever the internal data was changed or re-initialized.
		/// </summary>
		event EventHandler<SettingsChangedEventArgs> SettingsDataChanged;

		/// <summary>
		/// Load the default settings of the selected subset.
		/// </summary>
		/// <param name="settingsScope">The set of settings that should get reset to their ground truth (default) state.</param>
		void LoadDefaults(ISet<Type> settingsScope);

		/// <summary>
		/// Loads the supplied settings data using a specified method.
		/// </summary>
		void LoadSettings(SettingsChangeType changeType, SettingsData settings, ISet<Type> settingsScope = null);

		/// <summary>
		/// Get the users's profile settings.
		/// </summary>
		/// <returns>The current profile setting.</returns>
		SettingsData RetrieveUserProfileSettings();

		/// <summary>
		/// Store general setting in the profile.
		/// </summary>
		void SaveGeneralSettings();
	}
}

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Describes the source of the settings change event.
	/// </summary>
	public enum SettingsChangeType
	{
		/// <summary>
		/// The user manually changed the settings, e.g. by using the settings dialog.
		/// </summary>
		User,

		/// <summary>
		/// The settings where changed e.g. by using deserialization or the API.
		/// </summary>
		Automated,
		
		/// <summary>
		/// The settings where changed by loading a preset.
		/// </summary>
		PresetLoad,
		
		/// <summary>
		/// The settings where changed by opening a document.
		/// </summary>
		DocumentLoad,

		/// <summary>
		/// No change type applies.
		/// </summary>
		NA
	}
}

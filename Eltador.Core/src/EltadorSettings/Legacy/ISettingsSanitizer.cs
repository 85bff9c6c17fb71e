namespace Eltador.EltadorSettings.Legacy
{
	/// <summary>
	/// Describes a service that sanitizes project settings.
	/// </summary>
	public interface ISettingsSanitizer
	{
		/// <summary>
		/// Sanitizes a project settings file.
		/// </summary>
		void Sanitize(SettingsData data);
	}
}

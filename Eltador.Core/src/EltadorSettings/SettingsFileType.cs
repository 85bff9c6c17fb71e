namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Enumeration of the types of settings files taken into consideration to be stored as profile data, e.g. backgrounds and overlays.
	/// </summary>
	public enum SettingsFileType
	{
		/// <summary>
		/// Members have no explicit values, so inserting one shifts the numbers that follow.
		/// </summary>
		Skybox,
		LoadingScreenBackground,
		UiOverlay,
		CustomIcon
	}
}

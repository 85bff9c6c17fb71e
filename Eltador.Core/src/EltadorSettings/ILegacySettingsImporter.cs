namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Defines a type that return serialized settings files.
	/// </summary>
	public interface ILegacySettingsImporter
	{
		/// <summary>
		/// Reads a legacy settings file at the given path into SettingsData.
		/// </summary>
		SettingsData Import(string filePath);
	}
}

namespace Eltador.EltadorSettings.Legacy
{
	/// <summary>
	/// Describes a converter service from deserialized legacy bytes to a current settings state that Eltador can use.
	/// </summary>
	public interface ISettingsConverter
	{
		/// <summary>
		/// Converts the current content of an deserialized project settings file to a set of Eltador 2.x user settings.
		/// </summary>
		/// <param name="content">The deserialized byte array to be converted.</param>
		byte[] ConvertToDeserializableState(byte[] content);

		/// <summary>
		/// Converts a set of user settings back to a serializable project settings state.
		/// </summary>
		/// <param name="content">The byte array to be converted.</param>
		byte[] ConvertToSerializableState(byte[] content);
	}
}

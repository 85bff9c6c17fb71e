namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Defines a settings anchor for strongly typed settings.
	/// </summary>
	public interface ICurrentSingleSetting<T> : ICurrentSingleSetting
	{
		/// <summary>
		/// An object representing the (possibly) serialized contents of a setting.
		/// </summary>
		/// <remarks>On the set method, this replaces the currently active value.</remarks>
		T SerializedValue { get; set; }

		/// <summary>
		/// The deserialized and active value of the setting.
		/// </summary>
		T ActiveValue { get; set; }
	}
}

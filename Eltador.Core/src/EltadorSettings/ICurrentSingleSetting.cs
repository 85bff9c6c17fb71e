using System.ComponentModel;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Defines the settings anchor for multiple strongly typed setting implementations.
	/// </summary>
	public interface ICurrentSingleSetting : INotifyPropertyChanged
	{
		/// <summary>
		/// Gets a value indicating whether the setting can revert to it's default state.
		/// </summary>
		bool CanSetToDefault { get; }

		/// <summary>
		/// Gets or sets a value indicating whether the setting is locked or can be edited in the Settings dialog.
		/// </summary>
		bool IsLocked { get; set; }

		/// <summary>
		/// Sets the object to its default values.
		/// </summary>
		bool SetToDefault();
	}
}

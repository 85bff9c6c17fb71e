using System.ComponentModel;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Interface to handle user settings.
	/// </summary>
	/// <typeparam name="T">A UserSettingsGroup implementation.</typeparam>
	public interface ISetting<T> : INotifyPropertyChanged
		where T : INotifyPropertyChanged
	{
		/// <summary>
		/// Gets the user settings.
		/// </summary>
		T Value { get; }
	}
}

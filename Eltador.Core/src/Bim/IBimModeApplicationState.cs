using Eltador.Renderer;
using System.ComponentModel;

namespace Eltador.Bim
{
	/// <summary>
	/// A state provider for eltador's BIM mode (enabled/disabled).
	/// </summary>
	public interface IBimModeApplicationState : INotifyPropertyChanged
	{
		/// <summary>
		/// Gets a value indicating whether BIM mode is enabled.
		/// </summary>
		bool IsEnabled { get; }

		/// <summary>
		/// Trys to set the BIM mode to the given state. In case that this is not possible because another BIM mode state is currently active, this returns false.
		/// </summary>
		/// <returns>True if the new state could be set, false otherwise.</returns>
		bool TrySetEnabled(bool isEnabled);

		/// <summary>
		/// Trys to set the BIM mode to the given state. In case that this is not possible because another BIM mode state is currently active, this returns false.
		/// </summary>
		/// <returns>True if the new state could be set, false otherwise.</returns>
		bool TrySetEnabled(bool isEnabled, out EntitySelectionEventArgs lastSelectionEvent);
	}
}

using System.ComponentModel;

namespace Eltador.Auralization
{
	/// <summary>
	/// A logic object representing the active state of the auralization system.
	/// </summary>
	public interface IAuralizationLogic : INotifyPropertyChanged
	{
		/// <summary>
		/// Gets a value indicating whether the host application supports auralization.
		/// </summary>
		bool IsAuralizationSupported { get; }

		/// <summary>
		/// Gets or sets a value indicating whether auralization is currently enabled.
		/// </summary>
		bool IsAuralizationEnabled { get; set; }
	}
}

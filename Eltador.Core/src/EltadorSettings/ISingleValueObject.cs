using System.ComponentModel;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Interface for single value objects.
	/// </summary>
	public interface ISingleValueObject : INotifyPropertyChanged
	{
		/// <summary>
		/// Gets the value of the single value object.
		/// </summary>
		object Value { get; }
	}
}

using System.ComponentModel;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Interface for single value custom settings objects.
	/// </summary>
	/// <typeparam name="T">The enclosed type</typeparam>
	public interface ISingleValueObject<T> : ISingleValueObject
	{
		/// <summary>
		/// Gets or sets the value of the single value object.
		/// </summary>
		new T Value { get; set; }

		/// <summary>
		/// Gets the default value of the single value object.
		/// </summary>
		T DefaultValue { get; }
	}
}

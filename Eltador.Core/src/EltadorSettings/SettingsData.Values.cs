using System;
using System.Collections.Generic;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// The setting values, one <see cref="ISingleValueObject"/> per nested type of <see cref="Setting"/>.
	/// </summary>
	public partial class SettingsData
	{
		private readonly Dictionary<Type, ISingleValueObject> _values = new Dictionary<Type, ISingleValueObject>();

		/// <summary>
		/// Every value held, keyed by its setting type.
		/// </summary>
		public IReadOnlyDictionary<Type, ISingleValueObject> AllData => _values;

		public void Set<T>(T value) where T : ISingleValueObject
		{
			Set(typeof(T), value);
		}

		public void Set(Type settingType, ISingleValueObject value)
		{
			_values[settingType] = value;
		}

		/// <summary>
		/// False when no value is held; <paramref name="value"/> is then a new instance carrying the setting's default.
		/// </summary>
		public bool TryGetValue<T>(out T value) where T : ISingleValueObject
		{
			if (_values.TryGetValue(typeof(T), out var stored))
			{
				value = (T)stored;
				return true;
			}

			value = Activator.CreateInstance<T>();
			return false;
		}
	}
}

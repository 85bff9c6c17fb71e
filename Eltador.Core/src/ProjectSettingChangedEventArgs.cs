/*
 * Carries a changed setting's name as the property name, together with its new value.
 */
using System.ComponentModel;

namespace Eltador;

public class ProjectSettingChangedEventArgs : PropertyChangedEventArgs
{
	public object Value { get; }

	public ProjectSettingChangedEventArgs(string settingName, object value)
		: base(settingName)
	{
		Value = value;
	}
}

using System;

namespace Eltador.EltadorSettings.Legacy
{
	/// <summary>
	/// Defines a service returning a (possibly serialized) legacy settings file.
	/// </summary>
	public interface ISettingsProvider
	{
		/// <summary>
		/// Reads a settings file from the specified path.
		/// </summary>
		/// <exception cref="InvalidOperationException">Whenever something goes wrong while reading.</exception>
		SettingsData Read(string filePath);
	}
}

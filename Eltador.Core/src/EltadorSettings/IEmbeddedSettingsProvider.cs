using Eltador.Cad.Documents;
using System;
using System.Threading.Tasks;

namespace Eltador.EltadorSettings
{
	/// <summary>
	/// Provides an interface that can read and write <see cref="SettingsData"/> into the backing transaction.
	/// </summary>
	public interface IEmbeddedSettingsProvider : IEmbeddedDataProvider<SettingsData>
	{
		/// <summary>
		/// Gets the id of the settings preset currently applied to the document.
		/// </summary>
		Guid ActivePresetId { get; }

		/// <summary>
		/// Sets the active preset to the specified value.
		/// </summary>
		Task SetActivePresetIdAsync(Guid value);

		/// <summary>
		/// Tries to get the settings data of the preset with the specified id.
		/// </summary>
		bool TryGetSettingsData(Guid guid, out SettingsData settingsData);

		/// <summary>
		/// Retrieves the preset name for the specified Guid.
		/// </summary>
		string PresetName(Guid id);
	}
}

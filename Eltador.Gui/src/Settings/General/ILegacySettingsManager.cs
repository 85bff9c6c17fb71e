using System.Collections.Generic;

namespace Eltador.Gui.Settings.General
{
    /// <summary>
    /// Finds the settings files that older versions left behind.
    /// </summary>
    public interface ILegacySettingsManager
    {
        IEnumerable<LegacySettingsEntryViewModel> GetSettings();

        /// <summary>
        /// The file the legacy importer reads for the entry.
        /// </summary>
        string GetLegacySettings(LegacySettingsEntryViewModel entry);
    }
}

using System;

namespace Eltador.Gui.Settings.General
{
    /// <summary>
    /// One settings file of an older version, as the legacy import lists it.
    /// </summary>
    public class LegacySettingsEntryViewModel
    {
        public string Name { get; init; }

        public string FilePath { get; init; }

        public DateTime LastModified { get; init; }

        public override string ToString() => $"{Name} ({LastModified:g})";
    }
}

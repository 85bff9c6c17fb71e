/*
 * Carries the preset name and target document chosen in the save dialog.
 */
using Eltador.Core.Documents;

namespace Eltador.Gui.Settings.Presets
{
    public class SettingsPresetParams
    {
        public string PresetName { get; set; }
        public IDocumentDescriptor DocumentInfo { get; set; }
    }
}

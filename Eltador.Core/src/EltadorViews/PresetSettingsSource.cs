/*
 * Versionable view data pointing at a settings preset by id and name, typed "Preset", version 1.
 */
namespace Eltador.EltadorViews
{
    using System;

    public class PresetSettingsSource : IVersionableData
    {
        public Guid Identifier { get; set; }

        public string Name { get; set; }

        public string TypeName => "Preset";

        public int Version => 1;
    }
}

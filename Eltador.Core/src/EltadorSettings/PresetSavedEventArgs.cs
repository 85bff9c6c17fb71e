/*
 * Event data naming the preset that was just saved.
 */
using System;

namespace Eltador.EltadorSettings
{
    public class PresetSavedEventArgs : EventArgs
    {
        public PresetReference Preset { get; }

        public PresetSavedEventArgs(PresetReference preset)
        {
            Preset = preset;
        }
    }
}

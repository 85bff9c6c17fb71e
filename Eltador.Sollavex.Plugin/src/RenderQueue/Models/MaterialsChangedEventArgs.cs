using System;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// Raised by a material cache when host materials changed or were renamed.
    /// </summary>
    public class MaterialsChangedEventArgs : EventArgs
    {
        public MaterialsChangedEventArgs(LegacyChangedMaterial[] legacyChangedMaterials, RenamedMaterial[] renamedMaterials)
        {
            LegacyChangedMaterials = legacyChangedMaterials;
            RenamedMaterials = renamedMaterials;
        }

        public LegacyChangedMaterial[] LegacyChangedMaterials { get; }

        public RenamedMaterial[] RenamedMaterials { get; }
    }
}

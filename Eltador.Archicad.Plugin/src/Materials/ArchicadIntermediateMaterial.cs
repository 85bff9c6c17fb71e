using Eltador.Archicad.Plugin.Materials.EltadorMaterials;
using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin.Materials
{
    /// <summary>
    /// Intermediate Material state that containes the latest Native Material info combined with ELTADOR specific data and gsm texture identifieres if any.
    /// </summary>
    public class ArchicadIntermediateMaterial
    {
        /// <summary>
        /// Material data from Archicad Native Material.        
        /// </summary>
        public ArchicadMaterialParameter NativeMaterial { get; init; }

        /// <summary>
        /// ELTADOR specific material data.
        /// </summary>
        public EltadorMaterialData EltadorData { get; set; }
        
        /// <summary>
        /// If this identifier has a value, then the material has a texture from GSM.
        /// </summary>
        public uint? GsmTextureIdentifier { get; init; }
    }
}

/*
 * Declares serializable enums for material export: the kind of material, where a texture comes
 * from, and which slot it fills.
 */
namespace Eltador.Sketchup.Plugin.Export {
    using System;
    
    [Serializable]
    public enum SketchupMaterialType { GENERIC, GRASS, WATER, FOLIAGE }
    
    [Serializable]
    public enum SketchupTextureSource { SKETCHUP, TEXTURE_PATH_ABSOLUTE }
    
    [Serializable]
    public enum SketchupTextureSlot { ALBEDO, MASK, BUMP, ROUGHNESS }
}

namespace LightEditing {
    /// <summary>
    /// Exposes a single read-only path for exported textures.
    /// </summary>
    public interface ITextureExportSettings {
        string PathToExportedTextures {
            get;
        }
    }
}

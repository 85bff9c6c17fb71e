/*
 * Remembers the bitmap made for a SketchUp texture, so it can be reused when the same texture
 * appears again under compatible material settings. Entries are keyed by the material's texture
 * object, one per texture, and a new store replaces the old entry. A plain entry serves only
 * Textured materials. A colorized entry serves only TexturedAndColorized materials whose colorize
 * type and color equal the ones captured when it was stored.
 */
using System.Collections.Generic;
using GlmSharp;
using Eltador.Cad.Materials;
using Eltador.Sketchup.SketchupApi.Sketchup;
using MaterialType = Eltador.Sketchup.SketchupApi.Sketchup.MaterialType;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SketchupTextureCache
    {
        private readonly Dictionary<ITexture, CacheEntry> _cachedTextures = new();

        public bool TryGetCachedTexture(IMaterial material, out BitmapTextureSource textureSource)
        {
            // A material without a texture would give a null key, which Dictionary rejects with an
            // exception, so callers must pass textured materials.
            if (_cachedTextures.TryGetValue(material.Texture, out var entry) && entry.Matches(material))
            {
                textureSource = entry.Texture;
                return true;
            }

            textureSource = null;
            return false;
        }
        
        public void StoreTexture(IMaterial material, BitmapTextureSource textureSource)
        {
            // Any material type other than Textured gets a colorized entry that captures its
            // current colorize type and color.
            _cachedTextures[material.Texture] = CacheEntry.Create(material, textureSource);
        }

        private class CacheEntry
        {
            public BitmapTextureSource Texture { get; private init; }
            
            public virtual bool Matches(IMaterial material)
            {
                return material.MaterialType == MaterialType.Textured;
            }

            public static CacheEntry Create(IMaterial material, BitmapTextureSource texture)
            {
                if (material.MaterialType == MaterialType.Textured)
                {
                    return new CacheEntry
                    {
                        Texture = texture
                    };
                }
                
                return new ColorizedCacheEntry
                {
                    Texture = texture,
                    ColorizeType = material.ColorizeType,
                    Color = material.Color
                };
            }
        }
        
        private class ColorizedCacheEntry : CacheEntry
        {
            public ColorizeType ColorizeType { get; init; }
            public gvec4<byte> Color { get; init; }

            public override bool Matches(IMaterial material)
            {
                if (material.MaterialType != MaterialType.TexturedAndColorized)
                {
                    return false;
                }

                if (material.ColorizeType != ColorizeType)
                {
                    return false;
                }

                if (material.Color != Color)
                {
                    return false;
                }

                return true;
            }
        }
    }
}

/*
 * Builds a readable material name. A textured material whose display name starts with "Image" and
 * equals its internal name gets its texture file name appended, so "Image" with texture
 * "tex/brick.jpg" gives "Image brick.jpg". Any exception during this check falls back to the plain
 * display name.
 */
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;

namespace Eltador.Sketchup.Plugin
{
    public static class IMaterialExtensions
    {
        public static string GetProperDisplayName(this IMaterial _material)
        {
            if (_material.DisplayName.StartsWith("Image"))
            {
                try
                {
                    if (_material.MaterialType == MaterialType.MaterialTexture && _material.Name == _material.DisplayName)
                    {
                        var filename = System.IO.Path.GetFileName(_material.Texture.FileName);
                        return _material.DisplayName + " " + filename;
                    }
                }
                catch { }
            }
            return _material.DisplayName;
        }
    }
}

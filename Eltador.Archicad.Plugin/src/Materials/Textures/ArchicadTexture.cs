/*
 * Serializable texture settings: file path, brightness, inversion, and an optional explicit size
 * and rotation. Default builds a new instance on every read, with brightness 1, a 1 by 1 size, no
 * rotation and explicit transformation off, so callers may change it freely.
 */
using System;
using Eltador.Materials.Textures;
using Newtonsoft.Json;

namespace Eltador.Archicad.Plugin.Materials.Textures
{
    [Serializable]
    public class ArchicadTexture
    {
        public static ArchicadTexture Default => new()
        {
            Brightness = 1,
            IsInverted = false,
            Filepath = "",
            Height = 1,
            Width = 1,
            Rotation = 0,
            UseExplicitTransformation = false,
        };

        public bool IsCompatibleWithNativeMaterial => !Filepath.IsVideoTextureFile();
        
        public string Filepath { get; set; }
        public double Brightness { get; set; }
        public bool IsInverted { get; set; }

        /// <summary>
        /// Set FALSE if Archicad is responsible for correct scaling
        /// </summary>
        public bool UseExplicitTransformation { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
    }
}

/*
 * Plain data for one exported texture: where its image comes from, its brightness and inversion,
 * and its placement.
 */
using System;

namespace Eltador.Sketchup.Plugin.Export
{
    [Serializable]
    public class SerializedTexture
    {
        public SerializedTextureSource Source { get; set; }
        public string Filepath { get; set; }
        public double Brightness { get; set; }
        public bool IsInverted { get; set; }
        /// <summary>
        /// When false, SerializedMaterialCreator fills Width, Height and Rotation from the diffuse
        /// texture instead of from a decomposed transformation.
        /// </summary>
        public bool UseExplicitTransformation { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
    }
}

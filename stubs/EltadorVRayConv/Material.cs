// Stands in for the material description of the EltadorVRayConv scene conversion library: what VrsceneExporter
// fills from a renderer material before Importer.ImportMaterial writes it as a V-Ray material.
using System;

namespace EltadorVRayConv
{
    public class Material
    {
        public MaterialType MaterialType { get; set; }
        /// <summary>The renderer's bump map kind, taken as is (its name says whether the map is a normal map).</summary>
        public Enum BumpMapType { get; set; }
        public float Opacity { get; set; } = 1f;
        public float ImageFade { get; set; }
        public float Roughness { get; set; }
        public float BumpAmount { get; set; }
        public float Metallic { get; set; }
        public float Specular { get; set; }
        public float Refraction { get; set; }
        public float WaveScale { get; set; }
        public int GrassDensity { get; set; }
        public float GrassHeight { get; set; }
        public float GrassHeightVariation { get; set; }
        public bool DoubleSided { get; set; }
        public bool IsSolidGlass { get; set; }
        public ApiColor AlbedoColor { get; set; }
        /// <summary>a carries the emission strength.</summary>
        public ApiColor EmissiveColor { get; set; }
        public ApiColor TintColor { get; set; }
        public ApiColor WaterColor { get; set; }
        public Texture[] Textures { get; } = new Texture[(int)MaterialTextures.Texture_Count];
    }

    public class Texture
    {
        public string Filepath { get; set; }
        public float Brightness { get; set; } = 1f;
        public bool IsInverted { get; set; }
        /// <summary>The renderer's texture slot source channel, taken as is.</summary>
        public Enum TextureSlotSourceChannel { get; set; }
        public ApiMatrix Transformation { get; set; } = ApiMatrix.Identity;

        public bool IsDefined => !string.IsNullOrEmpty(Filepath);
    }
}

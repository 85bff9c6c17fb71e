/*
 * Preset material parameters: reflection settings per surface kind, water variants, and straw
 * heights for grass and carpet. Each property builds a new object on every access, so a caller may
 * change the settings it gets without affecting later reads. The reflection presets differ mainly
 * in roughness, from 0.0 for glass, glazing and mirror up to 0.8 for cloth. Mirror, metal and
 * clearcoat also set Metallic to 1.0.
 */
namespace Eltador.Materials
{
    using Eltador.Cad.Materials;
    using GlmSharp;

    public static class MaterialKeywordConstants
    {
        /// <summary>
        /// Being a const, this value is compiled into the code of every caller that uses it, so
        /// changing it takes effect only after those callers are rebuilt.
        /// </summary>
        public const double EmissiveStrength = 5000;

        /// <summary>
        /// Plain roughness of a material without a keyword family.
        /// </summary>
        public static PlainRoughnessSettings PlainRoughnessSettings => new PlainRoughnessSettings
        {
            Roughness = MaterialConstants.RoughnessFallback,
        };

        /// <summary>
        /// Frosted differs from glass only in roughness, 0.7 against 0.0, while both keep specular
        /// at 0.5.
        /// </summary>
        public static FullReflectionSettings FrostedGlassReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.7,
            },
            Specular = 0.5,
        };

        public static FullReflectionSettings GlassReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.0,
            },
            Specular = 0.5,
        };

        /// <summary>
        /// Glazing matches glass in roughness but raises specular from 0.5 to 0.8.
        /// </summary>
        public static FullReflectionSettings GlazingReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.0,
            },
            Specular = 0.8,
        };

        /// <summary>
        /// Mirror and metal share Metallic 1.0 and differ only in roughness, 0.0 against 0.3.
        /// </summary>
        public static FullReflectionSettings MirrorReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.0,
            },
            Metallic = 1.0,
            Specular = 0.5,
        };

        public static FullReflectionSettings MetalReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.3,
            },
            Metallic = 1.0,
            Specular = 0.5,
        };

        /// <summary>
        /// Polished sits just above the zero roughness of glass, at 0.02.
        /// </summary>
        public static FullReflectionSettings PolishedReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.02,
            },
            Specular = 0.5,
        };

        public static FullReflectionSettings CeramicReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.1,
            },
            Specular = 0.5,
        };

        public static FullReflectionSettings PlasticReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.5,
            },
            Specular = 0.5,
        };

        public static FullReflectionSettings ClothReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.8,
            },
            Specular = 0.5,
        };

        public static FullReflectionSettings MarbleReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.2,
            },
            Specular = 0.5,
        };

        /// <summary>
        /// Clearcoat combines the Metallic 1.0 of metal with the 0.5 roughness of plastic.
        /// </summary>
        public static FullReflectionSettings ClearcoatReflection => new FullReflectionSettings
        {
            Roughness = new PlainRoughnessSettings
            {
                Roughness = 0.5,
            },
            Metallic = 1.0,
            Specular = 0.5,
        };

        /// <summary>
        /// dvec3.Ones is (1, 1, 1); the ocean and river presets lower red and blue below that and
        /// keep green at 1.0.
        /// </summary>
        public static WaterMaterial WaterMaterial => new WaterMaterial
        {
            WaterColor = dvec3.Ones,
            WaveHeight = 0.5,
            WaveScale = 0.5,
            CausticsIntensity = 0.5,
        };

        /// <summary>
        /// Compared with plain water, ocean has higher waves (0.8) at a smaller wave scale (0.35).
        /// River has lower waves (0.3) at a larger scale (0.6) and weaker caustics (0.4).
        /// </summary>
        public static WaterMaterial OceanMaterial => new WaterMaterial
        {
            WaterColor = new dvec3(0.81, 1.0, 0.92),
            WaveHeight = 0.8,
            WaveScale = 0.35,
            CausticsIntensity = 0.5,
        };

        public static WaterMaterial RiverMaterial => new WaterMaterial
        {
            WaterColor = new dvec3(0.86, 1.0, 0.96),
            WaveHeight = 0.3,
            WaveScale = 0.6,
            CausticsIntensity = 0.4,
        };

        /// <summary>
        /// Straw presets pair a height with a height variation. Short grass and carpet both use
        /// zero for each, tall grass is tallest at 1.0 with little variation, and wild grass varies
        /// most at 1.0.
        /// </summary>
        public static StrawSettings GrassStrawSettings => new StrawSettings
        {
            Height = 0.3,
            HeightVariation = 0.3,
        };

        public static StrawSettings ShortGrassStrawSettings => new StrawSettings
        {
            Height = 0.0,
            HeightVariation = 0.0,
        };

        public static StrawSettings TallGrassStrawSettings => new StrawSettings
        {
            Height = 1.0,
            HeightVariation = 0.1,
        };

        public static StrawSettings WildGrassStrawSettings => new StrawSettings
        {
            Height = 0.5,
            HeightVariation = 1.0,
        };

        public static StrawSettings CarpetStrawSettings => new StrawSettings
        {
            Height = 0.0,
            HeightVariation = 0.0,
        };

        public static StrawSettings LongCarpetStrawSettings => new StrawSettings
        {
            Height = 0.2,
            HeightVariation = 0.1,
        };
    }
}

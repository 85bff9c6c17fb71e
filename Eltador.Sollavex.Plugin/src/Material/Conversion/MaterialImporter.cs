/*
 * Creates the starting NativeMaterial for an imported cad material, with Id 0 and the name copied.
 * Each of the four shader slots is chosen from the material's concrete type.
 * MaterialConverter.ConvertImportedCadMaterialToNativeMaterial uses this result as the base for
 * its cad-to-native conversion.
 */
using Eltador.Cad.Materials;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Materials;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class MaterialImporter
    {
        /// <summary>
        /// Creates the initial native material for an import. This will guess a <see cref="IColorShader"/>, <see cref="IBumpShader"/>, <see cref="IReflectivityShader"/> and <see cref="ITransparencyShader"/> based on a given <see cref="Cad.Materials.Material"/>.
        /// </summary>
        /// <param name="material">The material to guess from.</param>
        /// <returns>The initial <see cref="NativeMaterial"/> for the import.</returns>
        public static NativeMaterial CreateInitialNativeMaterialForImport(Cad.Materials.Material material)
        {
            return new NativeMaterial
            {
                Id = 0,
                Name = material.Name,
                ColorShader = GuessBestColorShader(material),
                BumpShader = GuessBestBumpShader(),
                ReflectivityShader = GuessBestReflectivityShader(material),
                TransparencyShader = GuessBestTransparencyShader(material)
            };
        }


        /// <summary>
        /// Only grass gets the grass color shader. Every other type, carpet included, gets a plain
        /// color shader.
        /// </summary>
        private static IColorShader GuessBestColorShader(Cad.Materials.Material material)
        {
            if (material is GrassMaterial)
            {
                return new GrassColorShader();
            }
            return new PlainColorShader();
        }

        /// <summary>
        /// Ignores the material and returns a none bump shader for every import.
        /// </summary>
        private static IBumpShader GuessBestBumpShader()
        {
            return new NoneBumpShader();
        }

        /// <summary>
        /// Self-illuminated materials get a glow shader, water gets none, and all other types get a
        /// plastic shader.
        /// </summary>
        private static IReflectivityShader GuessBestReflectivityShader(Cad.Materials.Material material)
        {
            return material switch
            {
                SelfIlluminatedMaterial => new GlowReflectivityShader(),
                WaterMaterial => new NoneReflectivityShader(),
                _ => new PlasticReflectivityShader()
            };
        }

        private static ITransparencyShader GuessBestTransparencyShader(Cad.Materials.Material material)
        {
            // Only default materials with alpha-based transparency get a glass shader; this
            // includes the frosted-glass and texture-transparency subtypes. Foliage and
            // self-illuminated materials with alpha transparency get none.
            if (material is DefaultMaterial defaultMaterial && defaultMaterial.Transparency is AlphaTransparencySettings)
            {
                return new GlassTransparencyShader();
            }
            else
            {
                return new NoneTransparencyShader();
            }
        }
    }
}

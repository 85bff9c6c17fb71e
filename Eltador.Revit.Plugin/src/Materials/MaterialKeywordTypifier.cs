/*
 * Turns a material into a grass or carpet material when its name matches one of those two keyword
 * families, and otherwise returns it unchanged. ApplyName asks MaterialKeywords for the family,
 * limited to SupportedMaterialFamilies, then dispatches through MaterialConversionMap to
 * CreateGrass or CreateCarpet. Each converter accepts only DefaultMaterial or
 * SelfIlluminatedMaterial, copies name, albedo and height, narrows reflection to basic settings
 * where needed, and picks straw settings by a second keyword match on the name. Each conversion
 * builds a new material object instead of changing the input.
 */
using Eltador.Cad.Materials;
using Eltador.Materials;
using System;
using System.Collections.Generic;

namespace Eltador.Revit.Plugin.Materials
{
    public static class MaterialKeywordTypifier
    {
        //The material families supported for conversion
        private static readonly MaterialKeywordFamily[] SupportedMaterialFamilies = new[]
        {
            MaterialKeywordFamily.Grass,
            MaterialKeywordFamily.Carpet
        };

        //How a material from a supported family is converted to a new material
        private static readonly Dictionary<MaterialKeywordFamily, Func<Material, Material>> MaterialConversionMap = new Dictionary<MaterialKeywordFamily, Func<Material, Material>>()
        {
            { MaterialKeywordFamily.Grass, CreateGrass },
            { MaterialKeywordFamily.Carpet, CreateCarpet }
        };

        /// <summary>
        /// Checks if the name matches a supported material family and
        /// converts the material if required.
        /// </summary>
        /// <param name="material">Material to convert</param>
        /// <returns>Material (converted if required)</returns>
        public static Material ApplyName(Material material)
        {
            //Check to see if this material belongs to a supported family
            MaterialKeywordFamily materialFamily = MaterialKeywords.GetMaterialFamily(material.Name, SupportedMaterialFamilies);
            // Undefined means no supported family matched. Every other family returned must have
            // an entry in MaterialConversionMap, so the array and the map must stay in step: a
            // family added to the array without a map entry would make the indexer throw
            // KeyNotFoundException.
            if (materialFamily != MaterialKeywordFamily.Undefined)
            {
                //Return the converted material
                return MaterialConversionMap[materialFamily](material);
            }

            //Simply return the material as is
            return material;
        }

        private static Material CreateGrass(Material material)
        {
            // GrassMaterial takes BasicReflectionSettings, so a DefaultMaterial's full reflection
            // is narrowed first, while a SelfIlluminatedMaterial's reflection is passed through as
            // is.
            if (material is DefaultMaterial texturedMaterial)
            {
                //Convert the settings first
                BasicReflectionSettings reflectionSettings = ConvertToBasicReflectionSettings(texturedMaterial.Reflection);

                return CreateGrass(texturedMaterial.Name, texturedMaterial.Albedo, texturedMaterial.Height, reflectionSettings);
            }
            else if (material is SelfIlluminatedMaterial selfIlluminatedMaterial)
            {
                return CreateGrass(selfIlluminatedMaterial.Name, selfIlluminatedMaterial.Albedo, selfIlluminatedMaterial.Height, selfIlluminatedMaterial.Reflection);
            }

            //This material did not require conversion, just return it
            return material;
        }

        /// <summary>
        /// Straw is derived only from the name, so two materials with the same name always get the
        /// same straw settings.
        /// </summary>
        private static Material CreateGrass(string name, AlbedoSettings albedoSettings, HeightSettings heightSettings, BasicReflectionSettings reflectionSettings)
        {
            var grassMaterial = new GrassMaterial()
            {
                Name = name,
                Albedo = albedoSettings,
                Reflection = reflectionSettings,
                Height = heightSettings,
                Straw = CreateGrassStrawSettings(name)
            };

            return grassMaterial;
        }

        private static Material CreateCarpet(Material material)
        {
            // Same split as for grass: DefaultMaterial reflection is narrowed to roughness and
            // specular, SelfIlluminatedMaterial reflection is reused directly.
            if (material is DefaultMaterial texturedMaterial)
            {
                //Convert the settings first
                BasicReflectionSettings reflectionSettings = ConvertToBasicReflectionSettings(texturedMaterial.Reflection);

                return CreateCarpet(texturedMaterial.Name, texturedMaterial.Albedo, texturedMaterial.Height, reflectionSettings);
            }
            else if (material is SelfIlluminatedMaterial selfIlluminatedMaterial)
            {
                return CreateCarpet(selfIlluminatedMaterial.Name, selfIlluminatedMaterial.Albedo, selfIlluminatedMaterial.Height, selfIlluminatedMaterial.Reflection);
            }

            // Any other material type is returned unconverted even though its name matched the
            // carpet family.
            return material;
        }

        private static Material CreateCarpet(string name, AlbedoSettings albedoSettings, HeightSettings heightSettings, BasicReflectionSettings reflectionSettings)
        {
            var carpetStrawSettings = CreateCarpetStrawSettings(name);

            var carpetMaterial = new CarpetMaterial()
            {
                Name = name,
                Albedo = albedoSettings,
                Reflection = reflectionSettings,
                Height = heightSettings,
                Straw = carpetStrawSettings
            };

            return carpetMaterial;
        }

        /// <summary>
        /// Only Roughness and Specular are carried over; any other values in the full settings are
        /// dropped. A null source throws NullReferenceException here.
        /// </summary>
        private static BasicReflectionSettings ConvertToBasicReflectionSettings(FullReflectionSettings fullReflectionSettings)
        {
            return new BasicReflectionSettings()
            {
                Roughness = fullReflectionSettings.Roughness,
                Specular = fullReflectionSettings.Specular
            };
        }

        /// <summary>
        /// The checks run in order and the first match wins, so a name matching both ShortGrass and
        /// TallGrass gets short-grass straw. A grass name matching none of the three falls back to
        /// the general grass settings.
        /// </summary>
        private static StrawSettings CreateGrassStrawSettings(string name)
        {
            if (MaterialKeywords.Matches(name, MaterialKeyword.ShortGrass))
            {
                return MaterialKeywordConstants.ShortGrassStrawSettings;
            }
            else if (MaterialKeywords.Matches(name, MaterialKeyword.TallGrass))
            {
                return MaterialKeywordConstants.TallGrassStrawSettings;
            }
            else if (MaterialKeywords.Matches(name, MaterialKeyword.WildGrass))
            {
                return MaterialKeywordConstants.WildGrassStrawSettings;
            }

            return MaterialKeywordConstants.GrassStrawSettings;
        }

        /// <summary>
        /// LongCarpet is the only carpet keyword with its own straw; any other carpet name gets the
        /// default carpet straw.
        /// </summary>
        private static StrawSettings CreateCarpetStrawSettings(string name)
        {
            if (MaterialKeywords.Matches(name, MaterialKeyword.LongCarpet))
            {
                return MaterialKeywordConstants.LongCarpetStrawSettings;
            }

            return MaterialKeywordConstants.CarpetStrawSettings;
        }
    }
}

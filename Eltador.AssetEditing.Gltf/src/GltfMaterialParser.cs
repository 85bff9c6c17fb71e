/*
 * Turns the materials array of a glTF document into GltfMaterial objects, one per source material
 * and in the same order. Standard glTF values are read first: PBR base colour, metallic and
 * roughness, textures, emissive factor and double-sidedness. Then an optional "ENS_material"
 * extension object is read, and any values it holds overwrite those defaults. Textures are
 * resolved from texture index to image to image URI by TryGetTextureFromIndex, which also applies
 * per-texture "ENS_material" and "KHR_texture_transform" extensions. The small TryGet helpers
 * return false when a property is absent, so absent properties leave the existing values in place.
 */
using glTFLoader.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Eltador.AssetEditing.Gltf
{
   public static class GltfMaterialParser
   {
      /// <summary>
      /// GltfLoader.Load parses the stream into the glTF schema object, and the overload below then
      /// does all of the work.
      /// </summary>
      public static List<GltfMaterial> GetMaterials(Stream gltfStream)
      {
         return GetMaterials(GltfLoader.Load(gltfStream));
      }

      public static List<GltfMaterial> GetMaterials(glTFLoader.Schema.Gltf gltf)
      {
         var materials = new List<GltfMaterial>();
         // A document with no materials array yields an empty list, not null.
         if (gltf.Materials == null)
         {
            return materials;
         }

         foreach (var material in gltf.Materials)
         {
            var gltfMaterial = new GltfMaterial
            {
               Name = material.Name,
            };
            if (material.PbrMetallicRoughness != null)
            {
               // These factors are copied as the schema object holds them. The extension's
               // "albedoColor", read later, replaces AlbedoColor when it is present.
               gltfMaterial.AlbedoColor = material.PbrMetallicRoughness.BaseColorFactor;
               gltfMaterial.Metallic = material.PbrMetallicRoughness.MetallicFactor;
               gltfMaterial.Roughness = material.PbrMetallicRoughness.RoughnessFactor;
               var baseColorTexture = material.PbrMetallicRoughness?.BaseColorTexture;
               if (baseColorTexture?.Index != null)
               {
                  // A texture whose index doesn't resolve to an image URI is dropped silently, so
                  // AlbedoTexture keeps its existing value.
                  if (TryGetTextureFromIndex(gltf, baseColorTexture.Index.Value, baseColorTexture.Extensions, out var albedoTextureInfo))
                  {
                     gltfMaterial.AlbedoTexture = albedoTextureInfo;
                  }
               }
            }

            var normalTexture = material.NormalTexture;
            if (normalTexture?.Index != null && TryGetTextureFromIndex(gltf, normalTexture.Index.Value, normalTexture.Extensions, out var bumpTextureInfo))
            {
               gltfMaterial.BumpTexture = bumpTextureInfo;
               // These are defaults that apply only when a normal texture resolves. The
               // extension's "bumpMapType" and "bumpAmount", read later, override them.
               gltfMaterial.BumpMapType = 2;
               gltfMaterial.BumpAmount = 1.0f;
            }

            if (material.EmissiveFactor != null)
            {
               // ToArray builds a new array, so the material does not share the schema's emissive
               // factor collection.
               gltfMaterial.EmissiveColor = material.EmissiveFactor.ToArray();
            }

            gltfMaterial.DoubleSided = material.DoubleSided;

            // The extension is expected to be a JSON object. Anything else fails the cast and
            // throws.
            if (material.Extensions != null && material.Extensions.TryGetValue("ENS_material", out var extension))
            {
               var materialExtension = (JObject)extension;

               if (TryGetPropertyValue<int>(materialExtension, "materialType", out var materialType))
               {
                  gltfMaterial.Type = materialType;
               }

               if (TryGetColor(materialExtension, "albedoColor", out var albedoColor))
               {
                  gltfMaterial.AlbedoColor = albedoColor;
               }

               if (TryGetPropertyValue(materialExtension, "imageFade", out float imageFade))
               {
                  gltfMaterial.ImageFade = imageFade;
               }

               if (TryGetTexture(gltf, materialExtension, "maskTexture", out var maskTextureInfo))
               {
                  gltfMaterial.MaskTexture = maskTextureInfo;
               }

               if (TryGetColor(materialExtension, "tintColor", out var tintColor))
               {
                  gltfMaterial.TintColor = tintColor;
               }

               if (TryGetPropertyValue<bool>(materialExtension, "isSolidGlass", out var isSolidGlass))
               {
                  gltfMaterial.IsSolidGlass = isSolidGlass;
               }

               if (TryGetPropertyValue(materialExtension, "bumpMapType", out int bumpMapType))
               {
                  // For example, a stored 0 becomes 1, while 3 stays 3.
                  gltfMaterial.BumpMapType = bumpMapType == 0 ? 1 : bumpMapType; // Do not allow bumpMapType==0 as this corresponds to "no bump".
               }

               if (TryGetPropertyValue<float>(materialExtension, "bumpAmount", out var bumpAmount))
               {
                  gltfMaterial.BumpAmount = bumpAmount;
               }

               if (TryGetTexture(gltf, materialExtension, "roughnessTexture", out var roughnessTextureInfo))
               {
                  gltfMaterial.RoughnessTexture = roughnessTextureInfo;
               }

               if (TryGetPropertyValue<float>(materialExtension, "specular", out var specular))
               {
                  gltfMaterial.Specular = specular;
               }

               if (TryGetPropertyValue<float>(materialExtension, "indexOfRefraction", out var indexOfRefraction))
               {
                  gltfMaterial.RefractiveIndex = indexOfRefraction;
               }

               if (TryGetPropertyValue<float>(materialExtension, "emissiveStrength", out var emissiveStrength))
               {
                  gltfMaterial.EmissiveStrength = emissiveStrength;
               }

               // This lookup and the "waterParams" and "windDirection" lookups below match keys
               // case-sensitively. The TryGet helpers match without regard to case.
               if (materialExtension.TryGetValue("grassParams", out var grassParamJson))
               {
                  var grassParameterExtension = (JObject)grassParamJson;
                  var grassParams = new GltfGrassParams();
                  if (TryGetPropertyValue<int>(grassParameterExtension, "grassTextureType", out var textureType))
                  {
                     grassParams.GrassTextureType = textureType;
                  }

                  if (TryGetPropertyValue<float>(grassParameterExtension, "grassHeight", out var grassHeight))
                  {
                     grassParams.GrassHeight = grassHeight;
                  }

                  if (TryGetPropertyValue<float>(grassParameterExtension, "grassHeightVariation", out var grassHeightVariation))
                  {
                     grassParams.GrassHeightVariation = grassHeightVariation;
                  }

                  // A grass object is attached whenever the key exists, even when none of its
                  // fields are present, in which case every field keeps its default.
                  gltfMaterial.GrassParams = grassParams;
               }

               if (materialExtension.TryGetValue("waterParams", out var waterParamJson))
               {
                  var waterParameterExtension = (JObject)waterParamJson;
                  var waterParams = new GltfWaterParams();

                  if (TryGetColor(waterParameterExtension, "waterColor", out var waterColor))
                  {
                     waterParams.WaterColor = waterColor;
                  }

                  if (TryGetPropertyValue<float>(waterParameterExtension, "causticsIntensity", out var causticsIntensity))
                  {
                     waterParams.CausticsIntensity = causticsIntensity;
                  }

                  if (TryGetPropertyValue<bool>(waterParameterExtension, "overrideWindSettings", out var overrideWindSettings))
                  {
                     waterParams.OverrideWindSettings = overrideWindSettings;
                  }

                  if (waterParameterExtension.TryGetValue("windDirection", out var windDirection))
                  {
                     // This replaces the constructor's two-element array with one as long as the
                     // JSON array. Each element must convert to float.
                     waterParams.WindDirection = ((JArray)windDirection).Select(wd => (float)wd).ToArray();
                  }

                  if (TryGetPropertyValue<float>(waterParameterExtension, "waveHeight", out var waveHeight))
                  {
                     waterParams.WaveHeight = waveHeight;
                  }

                  if (TryGetPropertyValue<float>(waterParameterExtension, "waveScale", out var waveScale))
                  {
                     waterParams.WaveScale = waveScale;
                  }

                  gltfMaterial.WaterParams = waterParams;
               }
            }

            materials.Add(gltfMaterial);
         }

         return materials;
      }

      /// <summary>
      /// Reads a texture slot of the form {"index": n, "extensions": {...}} from an extension
      /// object. A missing slot or a missing "index" returns false and leaves texture null.
      /// </summary>
      private static bool TryGetTexture(glTFLoader.Schema.Gltf gltf, JObject textureObject, string property, out GltfMaterialTexture texture)
      {
         texture = null;

         if (!textureObject.TryGetValue(property, StringComparison.InvariantCultureIgnoreCase, out var textureSlot))
         {
            return false;
         }

         var index = textureSlot["index"];
         if (index == null)
         {
            return false;
         }

         // Turns the slot's JSON "extensions" into the same dictionary shape that schema
         // TextureInfo objects carry, so both paths share TryGetTextureFromIndex.
         var extensions = GetExtensionsFromTextureObject((JObject)textureSlot);

         return TryGetTextureFromIndex(gltf, index.Value<int>(), extensions, out texture);
      }

      /// <summary>
      /// Creates a texture only after the filename resolves. The extension dictionary may be null,
      /// and then the texture keeps the identity transformation, IsInverted false and brightness 1.
      /// </summary>
      private static bool TryGetTextureFromIndex(glTFLoader.Schema.Gltf gltf, int index, Dictionary<string, object> extensions, out GltfMaterialTexture texture)
      {
         texture = null;

         if (!TryGetTextureFilenameFromIndex(gltf, index, out var textureFilename))
         {
            return false;
         }

         texture = new GltfMaterialTexture(textureFilename);

         if (extensions?.ContainsKey("ENS_material") == true)
         {
            AddEltadorTextureExtensionParameters((JObject)extensions["ENS_material"], texture);
         }

         if (extensions?.ContainsKey("KHR_texture_transform") == true)
         {
            // This uses only "scale" and "rotation" from the Khronos extension. Any other fields
            // it holds are not read.
            AddKhronosExtensionParameters((JObject)extensions["KHR_texture_transform"], texture);
         }

         return true;
      }

      /// <summary>
      /// Any exception is swallowed and reported as false. This covers an index out of range, a
      /// null Textures or Images array, and an image index out of range.
      /// </summary>
      private static bool TryGetTextureFilenameFromIndex(glTFLoader.Schema.Gltf gltf, int index, out string texture)
      {
         try
         {
            Texture currentTexture = gltf.Textures[index];
            if (currentTexture.Source != null)
               {
                  texture = gltf.Images[currentTexture.Source.Value].Uri;
                  // An image with no Uri also counts as a failure, so only textures that point to
                  // a URI are returned.
                  return texture != null;
               }
         }
         catch { }

         texture = null;
         return false;
      }

      /// <summary>
      /// Each child of "extensions" is cast to JProperty, which assumes "extensions" is a JSON
      /// object. A missing key gives an empty dictionary.
      /// </summary>
      private static Dictionary<string, object> GetExtensionsFromTextureObject(JObject textureSlot)
      {
         var extensions = new Dictionary<string, object>();

         var extensionToken = textureSlot["extensions"];
         if (extensionToken != null)
         {
            foreach (var extension in extensionToken)
            {
               var property = (JProperty)extension;
               extensions.Add(property.Name, property.Value);
            }
         }

         return extensions;
      }

      /// <summary>
      /// Sets only the fields present in the extension. A null extension object leaves the texture
      /// unchanged.
      /// </summary>
      private static void AddEltadorTextureExtensionParameters(JObject eltadorTextureExtension, GltfMaterialTexture texture)
      {
         if (eltadorTextureExtension == null)
         {
            return;
         }

         if (TryGetPropertyValue(eltadorTextureExtension, "isInverted", out bool isInverted))
         {
            texture.IsInverted = isInverted;
         }

         if (TryGetPropertyValue(eltadorTextureExtension, "brightness", out float brightness))
         {
            texture.Brightness = brightness;
         }
      }

      private static void AddKhronosExtensionParameters(JObject khronosExtension, GltfMaterialTexture texture)
      {
         if (khronosExtension == null)
         {
            return;
         }

         // A missing scale defaults to (1, 1) and a missing rotation to 0, so an extension with
         // neither field gives the identity matrix. For example, scale [2, 2] with no rotation
         // gives the diagonal 2, 2, 1.
         var scale = khronosExtension["scale"];
         if (scale == null)
         {
            scale = new JArray(1, 1);
         }

         var rotation = khronosExtension["rotation"] ?? 0;

         texture.Transformation = GltfTextureTransformationHelper.GetTransformation(scale[0].Value<float>(), scale[1].Value<float>(), rotation.Value<float>());
      }

      /// <summary>
      /// Matching ignores case. The token goes through Convert.ChangeType, so a value that can't
      /// convert to T, such as an object or array, throws instead of returning false.
      /// </summary>
      private static bool TryGetPropertyValue<T>(JObject obj, string propertyName, out T value)
      {
         if (obj.TryGetValue(propertyName, StringComparison.InvariantCultureIgnoreCase, out var token))
         {
            value = (T)Convert.ChangeType(token, typeof(T));
            return true;
         }

         value = default;
         return false;
      }

      /// <summary>
      /// Accepts an array of any length and converts each element to float, so both three- and
      /// four-component colours come through unchanged.
      /// </summary>
      private static bool TryGetColor(JObject obj, string property, out float[] color)
      {
         if (obj.TryGetValue(property, StringComparison.InvariantCultureIgnoreCase, out var colorToken))
         {
            color = ((JArray)colorToken).Select(c => (float)c).ToArray();
            return true;
         }

         color = null;
         return false;
      }
   }
}

/*
 * Collects texture info objects by the file path they reference, then rebuilds the glTF images,
 * samplers and textures arrays so that each distinct path gets one image and one texture. It
 * shares its root JObject with GltfExport. AddTextureMapping is called during material processing,
 * and WriteToGltf runs once at the end, overwriting every registered descriptor's index.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Eltador.AssetEditing.Gltf.Export;

public class GltfExportTextureData(JObject gltf)
{
   private readonly JObject _gltf = gltf;

   /// <summary>
   /// Paths are compared as exact strings, so "a.png" and "./a.png" become separate images.
   /// </summary>
   private readonly Dictionary<string, List<JObject>> _textureFileMaterialMap = new();

   public void AddTextureMapping(JObject gltfMaterialTexture, string textureFile)
   {
      if (_textureFileMaterialMap.TryGetValue(textureFile, out List<JObject>? materialReferences))
         materialReferences.Add(gltfMaterialTexture);
      else
         _textureFileMaterialMap.Add(textureFile, [gltfMaterialTexture]);
   }

   public void WriteToGltf()
   {
      // With nothing registered, all three arrays are removed.
      if (_textureFileMaterialMap.Count == 0)
      {
         _gltf.Remove(GltfFields.Images);
         _gltf.Remove(GltfFields.Samplers);
         _gltf.Remove(GltfFields.Textures);
         return;
      }

      var imageArray = new JArray();
      var samplerArray = new JArray { new JObject() };
      var textureArray = new JArray();

      // Each distinct path becomes image i and texture i, with source i and the single default
      // sampler. For example, a.png used twice and b.png used once give two images, and both a.png
      // descriptors get index 0.
      foreach (var textureDataEntry in _textureFileMaterialMap)
      {
         var textureFilePath = textureDataEntry.Key;

         var textureDescriptor = new JObject(new JProperty(GltfFields.ImageUri, textureFilePath));
         var sceneResource = new JObject
         {
            { GltfFields.TextureSource, imageArray.Count },
            { GltfFields.TextureSampler, 0 },
         };

         foreach (var materialReference in textureDataEntry.Value)
         {
            materialReference["index"] = textureArray.Count;
         }

         imageArray.Add(textureDescriptor);
         textureArray.Add(sceneResource);
      }

      _gltf[GltfFields.Images] = imageArray;
      _gltf[GltfFields.Samplers] = samplerArray;
      _gltf[GltfFields.Textures] = textureArray;
   }
}

/*
 * Rewrites a parsed glTF JSON tree in place before it is serialized. It can wrap all original root
 * nodes under one generated transform node, drop the COLOR_0 vertex attribute, rename LOD-marked
 * nodes and meshes, and replace material properties from managed overrides. The instance holds a
 * single JObject, and every public method mutates it directly, so each call sees the changes made
 * by earlier calls. Material updates collect texture references in a GltfExportTextureData and
 * rebuild the images, samplers and textures arrays at the end. ToByteArray then emits the current
 * tree as indented UTF-8 JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GlmSharp;
using Newtonsoft.Json.Linq;

namespace Eltador.AssetEditing.Gltf.Export;

public class GltfExport
{
   /// <summary>
   /// The constructor stores the reference it was given, so every edit here also shows through the
   /// caller's JObject.
   /// </summary>
   private readonly JObject _gltf;

   public GltfExport(JObject gltf)
   {
      _gltf = gltf;
   }

   /// <summary>
   /// Prepends a node that carries the matrix and makes it the only root of a single scene. Every
   /// node index stored in children, skin joints, skin skeletons and animation channel targets is
   /// shifted by one to match the insert. The identity check skips all of this, including the scene
   /// rewrite, so a scale of 1 with Y up leaves the file untouched.
   /// </summary>
   public void SetTransformation(mat4 transformationMatrix)
   {
      if (transformationMatrix == mat4.Identity)
         return;

      // Requires a nodes array. The list holds the same node objects, so editing their children
      // below changes the originals; the list itself is written back at the end.
      var nodes = _gltf[GltfFields.Nodes]!.Cast<JObject>().ToList();

      // Must be computed on the original indices before any shifting; the +1 is applied when the
      // root's children are built. Example: nodes [A with children [1], B] give top-level [0], so
      // the root gets children [1] and A's children become [2].
      IEnumerable<int> topLevelNodeIndices = GetTopLevelNodeIndices();

      // Add +1 to each child index since we insert a new transformation node at the beginning of the nodes array
      foreach (JObject node in nodes)
      {
         if (node.ContainsKey(GltfFields.Children))
         {
            var childrenArray = node[GltfFields.Children]!.Select(cIndex => (int)cIndex + 1);
            node[GltfFields.Children] = new JArray(childrenArray);
         }
      }

      // Skin joints, skeletons and animation targets also refer to nodes by index
      if (_gltf["skins"] is JArray skins)
      {
         foreach (JObject skin in skins.OfType<JObject>())
         {
            if (skin["joints"] is JArray joints)
               skin["joints"] = new JArray(joints.Select(j => (int)j + 1));
            // skeleton is a single node index rather than an array, so it is shifted on its own.
            if (skin["skeleton"] != null)
               skin["skeleton"] = (int)skin["skeleton"]! + 1;
         }
      }

      if (_gltf["animations"] is JArray animations)
      {
         // Flattens the channels of every animation. An animation without channels contributes
         // nothing, and a target without a node index is left as it is.
         foreach (var target in animations.SelectMany(a => a["channels"] ?? new JArray()).Select(c => c["target"]).OfType<JObject>())
         {
            if (target["node"] != null)
               target["node"] = (int)target["node"]! + 1;
         }
      }

      // Add new transformation node with the original top-level nodes as its children
      var newRootNode = new JObject
      {
         [GltfFields.NodeName] = "GENERATED_ROOT",
         [GltfFields.Children] = new JArray(topLevelNodeIndices.Select(i => i + 1).ToArray()),
         [GltfFields.Matrix] = new JArray(transformationMatrix.ToArray())
      };

      // Inserting at index 0 shifts every original node by one, which is why child, skin, animation
      // and top-level indices are incremented above.
      nodes.Insert(0, newRootNode);

      // The edited list is written back as the new nodes array, with the generated root as element
      // 0.
      _gltf[GltfFields.Nodes] = new JArray(nodes);

      // Discards any existing scenes and leaves one scene whose only root is node 0, the generated
      // node.
      _gltf[GltfFields.Scenes] = new JArray { new JObject { [GltfFields.Nodes] = new JArray(0) } };
   }

   /// <summary>
   /// Top-level nodes are not children of any nodes. They are the root nodes of a scene.
   /// </summary>
   /// <returns>A list of indices of the nodes that are not children of any node.</returns>
   private IList<int> GetTopLevelNodeIndices()
   {
      var childNodes = new List<int>(); // list of all child nodes in the scene
      var topLevelNodeIndices = new List<int>();

      foreach (JObject node in _gltf[GltfFields.Nodes]!)
      {
         // A node can be a child of exactly one node. When we know a node is a child of a node (childIndex), we can add it to the child nodes list.
         if (node.ContainsKey(GltfFields.Children))
            childNodes.AddRange(node[GltfFields.Children]!.Select(c => (int)c));
      }

      // Since each node has acheived its max in-degree (1), we can iterate through all nodes and take each node that is not a child (in-degree 0) as a top-level node.
      for (var i = 0; i < _gltf[GltfFields.Nodes]!.Count(); i++)
      {
         // A node that no node lists as a child is a root. With an empty nodes array the result is
         // empty, and the generated root then gets no children.
         if (!childNodes.Contains(i))
            topLevelNodeIndices.Add(i);
      }

      return topLevelNodeIndices;
   }

   /// <summary>
   /// Removes only the COLOR_0 key from each primitive's attributes. The accessor it pointed to
   /// stays in the file, and other color sets are kept. Every mesh must have a primitives array,
   /// and a meshes array must exist.
   /// </summary>
   public void StripVertexColors()
   {
      const string colorKey = GltfFields.Attributes;
      const string color0Key = GltfFields.Color0;

      IEnumerable<JToken> meshObjects = _gltf[GltfFields.Meshes]!.SelectMany(m => m[GltfFields.Primitives]!);

      foreach (JObject primitive in meshObjects)
      {
         if (primitive.ContainsKey(colorKey))
            ((JObject)primitive[colorKey]!).Remove(color0Key);
      }
   }

   /// <summary>
   /// Renames rather than removes. Every case-sensitive occurrence of LOD in a node or mesh name is
   /// replaced by a fixed token, so "Body_LOD1" keeps its prefix and suffix around the token. Both
   /// a nodes and a meshes array must exist.
   /// </summary>
   public void StripLods()
   {
      void ReplaceLodNameParticle(JObject obj)
      {
         // They are not always in the name field
         if (!obj.ContainsKey(GltfFields.NodeName))
            return;

         var name = obj[GltfFields.NodeName]!.ToString();

         if (name.Contains("LOD"))
            obj[GltfFields.NodeName] = name.Replace("LOD", "EC8FB2CC");
      }

      foreach (var node in _gltf[GltfFields.Nodes]!)
      {
         ReplaceLodNameParticle((JObject)node);
      }

      foreach (var mesh in _gltf[GltfFields.Meshes]!)
      {
         ReplaceLodNameParticle((JObject)mesh);
      }
   }

   /// <summary>
   /// Pairs each native material with the first override whose Name equals the native name. A
   /// matched material is rewritten from its override. An unmatched material keeps its properties,
   /// but its textures are registered so they survive the rebuild of the texture arrays. The order
   /// matters: the native lookups read the old textures and images arrays, which WriteToGltf
   /// replaces only after every material has been handled.
   /// </summary>
   public void UpdateMaterials(ICollection<GltfMaterial> materialOverrides)
   {
      // Runs before the early return, so the material extension is listed in extensionsUsed even
      // when the file has no materials array.
      ValidateExtensionEntry();

      // If there are no materials in addition to the default mimport mtl, then there is no materials field at all so we will fail the cast here
      if (_gltf[GltfFields.Materials] as JArray is not { } materials)
         return;

      var textureData = new GltfExportTextureData(_gltf);

      foreach (var material in materials.Cast<JObject>())
      {
         // If we have a material override with the same name we either copy the managed fields to the native material
         if (TryGetGltfMaterialOverride(material, out GltfMaterial? materialOverride))
            UpdateGltfMaterial(material, materialOverride!, textureData);
         else
            // or register all textures referenced by the native material
            RegisterNativeTextures(material, textureData);
      }

      // Only the textures registered above appear in the rebuilt images and textures arrays, and
      // each registered descriptor receives its final index here.
      textureData.WriteToGltf();

      bool TryGetGltfMaterialOverride(JToken nativeMaterial, out GltfMaterial? materialOverride)
      {
         // Exact, case-sensitive comparison. The native material needs a name field whenever there
         // is at least one override to compare against.
         materialOverride = materialOverrides.FirstOrDefault(m => m.Name == nativeMaterial[GltfFields.MaterialName]!.ToString());
         return materialOverride != null;
      }
   }

   /// <summary>
   /// Creates extensionsUsed if it is absent and adds the custom material extension only when no
   /// existing entry matches it, so repeated calls leave a single entry.
   /// </summary>
   private void ValidateExtensionEntry()
   {
      var extensions = (JArray?)_gltf[GltfFields.ExtensionsUsed];
      if (extensions == null)
      {
         extensions = [];
         _gltf[GltfFields.ExtensionsUsed] = extensions;
      }

      foreach (var e in extensions)
      {
         if (e.ToString() == GltfExtensionFields.MaterialExtension)
            return;
      }

      extensions.Add(GltfExtensionFields.MaterialExtension);
   }

   /// <summary>
   /// Serializes the tree as it stands, so the output reflects every earlier call.
   /// Encoding.UTF8.GetBytes emits no byte order mark.
   /// </summary>
   public byte[] ToByteArray()
   {
      return Encoding.UTF8.GetBytes(_gltf.ToString(Newtonsoft.Json.Formatting.Indented));
   }

   /// <summary>
   /// Collects the base color, normal, mask and roughness slots of an unmatched material, each
   /// resolved through textures[index].source to images[source].uri. A slot is skipped when it is
   /// absent, has no index, points at a texture without a source, or points at an image without a
   /// uri.
   /// </summary>
   private void RegisterNativeTextures(JObject nativeMaterial, GltfExportTextureData textureData)
   {
      void RegisterTextureFile(JObject? gltfMaterialTexture)
      {
         if (gltfMaterialTexture == null)
            return;

         // -1 marks a missing value here and in the source lookup below.
         var textureIndex = gltfMaterialTexture[GltfFields.MaterialTextureIndex]?.Value<int>() ?? -1;

         if (textureIndex == -1)
            return;

         // Resolves the image through the texture's source index.
         var imageIndex = _gltf[GltfFields.Textures]?[textureIndex]?[GltfFields.TextureSource]?.Value<int>() ?? -1;

         if (imageIndex == -1)
            return;

         var textureFilePath = _gltf[GltfFields.Images]?[imageIndex]?[GltfFields.ImageUri]?.ToString();

         // The texture info object itself is registered, so WriteToGltf later overwrites its index
         // field in place.
         if (!string.IsNullOrEmpty(textureFilePath))
            textureData.AddTextureMapping(gltfMaterialTexture, textureFilePath);
      }

      var albedoTexture = (JObject?)nativeMaterial[GltfFields.PbrMetallicRoughness]?[GltfFields.BaseColorTexture];
      RegisterTextureFile(albedoTexture);

      var bumpTexture = (JObject?)nativeMaterial[GltfFields.NormalTexture];
      RegisterTextureFile(bumpTexture);

      var extendedMaterial = (JObject?)nativeMaterial[GltfFields.Extensions]?[GltfExtensionFields.MaterialExtension];
      if (extendedMaterial != null)
      {
         var maskTexture = (JObject?)extendedMaterial[GltfExtensionFields.MaskTexture];
         RegisterTextureFile(maskTexture);

         var roughnessTexture = (JObject?)extendedMaterial[GltfExtensionFields.RoughnessTexture];
         RegisterTextureFile(roughnessTexture);

         // The heightTexture usage is intentionally left out as we don't want to re-inject it to the native material

      }
   }

   /// <summary>
   /// Overwrites the native material with the override's values. These are the name, the PBR
   /// factors and textures, the emissive factor, doubleSided, and every field of the custom
   /// material extension, whose containers are created if they are missing. Values the override
   /// leaves null (textures, emissive color, water and grass parameters) are removed instead of
   /// being kept from the native material.
   /// </summary>
   private void UpdateGltfMaterial(JObject gltfMaterial, GltfMaterial materialReplacement, GltfExportTextureData textureData)
   {
      // Write Property <-> JSON Mapping
      gltfMaterial[GltfFields.MaterialName] = materialReplacement.Name;

      var pbrProperties = (JObject?)gltfMaterial[GltfFields.PbrMetallicRoughness];
      // Metallic, roughness, base color factor and the albedo texture are written only when the
      // native material already has a pbrMetallicRoughness object.
      if (pbrProperties is not null)
      {
         // Set pbr properties
         pbrProperties[GltfFields.MetallicFactor] = new JValue(materialReplacement.Metallic);
         pbrProperties[GltfFields.RoughnessFactor] = new JValue(materialReplacement.Roughness);

         // Set optional pbr properties
         pbrProperties[GltfFields.BaseColorFactor] = new JArray(materialReplacement.AlbedoColor);
         AddOrRemoveMaterialTexture(materialReplacement.AlbedoTexture, pbrProperties, GltfFields.BaseColorTexture);
      }

      // Use albedo as fallback/backing texture for bump too
      AddOrRemoveMaterialTexture(materialReplacement.BumpTexture, gltfMaterial, GltfFields.NormalTexture, materialReplacement.AlbedoTexture);

      if (materialReplacement.EmissiveColor != null)
      {
         // A strength of zero writes all zeros regardless of the color. For example, color [1,
         // 0.5, 0] with strength 0 becomes [0, 0, 0], while any other strength writes the color
         // unchanged.
         var emissiveColor = materialReplacement.EmissiveStrength == 0 ? new float[3] : materialReplacement.EmissiveColor;
         gltfMaterial[GltfFields.EmissiveFactor] = new JArray(emissiveColor);
      }
      else
      {
         gltfMaterial.Remove(GltfFields.EmissiveFactor);
      }

      gltfMaterial[GltfFields.DoubleSided] = new JValue(materialReplacement.DoubleSided);

      // Write extension properties
      var materialExtensions = (JObject?)gltfMaterial[GltfFields.Extensions];

      if (materialExtensions == null)
      {
         materialExtensions = [];
         gltfMaterial[GltfFields.Extensions] = materialExtensions;
      }

      // Read back through the material, which at this point always has an extensions object.
      var extensionProperties = (JObject?)gltfMaterial[GltfFields.Extensions]![GltfExtensionFields.MaterialExtension];

      if (extensionProperties == null)
      {
         extensionProperties = [];
         gltfMaterial[GltfFields.Extensions]![GltfExtensionFields.MaterialExtension] = extensionProperties;
      }

      extensionProperties[GltfExtensionFields.MaterialType] = new JValue(materialReplacement.Type);
      extensionProperties[GltfExtensionFields.AlbedoColor] = new JArray(materialReplacement.AlbedoColor);
      extensionProperties[GltfExtensionFields.ImageFade] = new JValue(materialReplacement.ImageFade);

      AddOrRemoveMaterialTexture(materialReplacement.MaskTexture, extensionProperties, GltfExtensionFields.MaskTexture, materialReplacement.AlbedoTexture);
      extensionProperties[GltfExtensionFields.TintColor] = new JArray(materialReplacement.TintColor);

      extensionProperties[GltfExtensionFields.IsSolidGlass] = new JValue(materialReplacement.IsSolidGlass);
      // frosted is copied from isSolidGlass only when it is absent, so an existing frosted value
      // is kept even when isSolidGlass changes.
      if (extensionProperties[GltfExtensionFields.Frosted] == null)
         extensionProperties[GltfExtensionFields.Frosted] = extensionProperties[GltfExtensionFields.IsSolidGlass];

      // The height texture is always dropped, in line with its omission when native textures are
      // registered.
      extensionProperties.Remove(GltfExtensionFields.HeightTexture);
      extensionProperties[GltfExtensionFields.BumMapType] = new JValue(materialReplacement.BumpMapType);
      extensionProperties[GltfExtensionFields.BumAmount] = new JValue(materialReplacement.BumpAmount);
      AddOrRemoveMaterialTexture(materialReplacement.RoughnessTexture, extensionProperties, GltfExtensionFields.RoughnessTexture, materialReplacement.AlbedoTexture);

      extensionProperties[GltfExtensionFields.Specular] = new JValue(materialReplacement.Specular);
      extensionProperties[GltfExtensionFields.IndexOfRefraction] = new JValue(materialReplacement.RefractiveIndex);
      extensionProperties[GltfExtensionFields.EmissiveStrength] = new JValue(materialReplacement.EmissiveStrength);

      // The water and grass parameter blocks are each replaced whole, never merged with values
      // already present.
      if (materialReplacement.WaterParams is null)
      {
         extensionProperties.Remove(GltfExtensionFields.WaterParams);
      }
      else
      {
         extensionProperties[GltfExtensionFields.WaterParams] = new JObject
         {
            [GltfExtensionFields.WaterColor] = new JArray(materialReplacement.WaterParams.WaterColor),
            [GltfExtensionFields.CausticsIntensity] = new JValue(materialReplacement.WaterParams.CausticsIntensity),
            [GltfExtensionFields.OverrideWindSettings] = new JValue(materialReplacement.WaterParams.OverrideWindSettings),
            [GltfExtensionFields.WindDirection] = new JArray(materialReplacement.WaterParams.WindDirection),
            [GltfExtensionFields.WaveHeight] = new JValue(materialReplacement.WaterParams.WaveHeight),
            [GltfExtensionFields.WaveScale] = new JValue(materialReplacement.WaterParams.WaveScale),
         };
      }

      if (materialReplacement.GrassParams is null)
      {
         extensionProperties.Remove(GltfExtensionFields.GrassParams);
      }
      else
      {
         extensionProperties[GltfExtensionFields.GrassParams] = new JObject
         {
            [GltfExtensionFields.GrassTextureType] = new JValue(materialReplacement.GrassParams.GrassTextureType),
            [GltfExtensionFields.GrassHeight] = new JValue(materialReplacement.GrassParams.GrassHeight),
            [GltfExtensionFields.GrassHeightVariation] = new JValue(materialReplacement.GrassParams.GrassHeightVariation),
         };
      }

      // Writes a texture info object under textureProperty in the given parent, or removes that
      // property when the texture is null. The index starts as -1 and is filled in by WriteToGltf,
      // which gives every descriptor registered with the same file name the same index.
      void AddOrRemoveMaterialTexture(GltfMaterialTexture? texture, JObject extendedMaterial, string textureProperty, GltfMaterialTexture? backingTexture = null)
      {
         if (texture == null)
         {
            extendedMaterial.Remove(textureProperty);
            return;
         }

         var gltfTextureDescriptor = new JObject
         {
            { GltfFields.MaterialTextureIndex, -1 }
         };
         string textureFilePath = texture.Filename;
         // isInverted and brightness are stored in the custom extension on the texture info
         // object, not on the texture entry.
         var textureExtensions = new JObject
         {
            {
               GltfExtensionFields.MaterialExtension, new JObject
               {
                  { GltfExtensionFields.TextureIsInverted, texture.IsInverted },
                  { GltfExtensionFields.TextureBrightness, texture.Brightness }
               }
            }
         };

         // The texture's own transformation takes precedence. The backing texture is consulted
         // only when the first has none, and it contributes only its transformation, never its
         // file.
         if (TrySetTextureTransformation(texture, out var transformObject) || TrySetTextureTransformation(backingTexture, out transformObject))
            textureExtensions.Add(GltfExtensionFields.KhronosTextureTransformExtension, transformObject!);

         gltfTextureDescriptor.Add(new JProperty(GltfFields.Extensions, textureExtensions));

         textureData.AddTextureMapping(gltfTextureDescriptor, textureFilePath);
         extendedMaterial[textureProperty] = gltfTextureDescriptor;
      }
   }

   /// <summary>
   /// Returns false with a null object when the texture is null or has no transformation. Otherwise
   /// it decomposes the transformation into U and V scale and a rotation angle, and writes only
   /// those two keys. Each successful call also registers the KHR extension as used and required.
   /// </summary>
   private bool TrySetTextureTransformation(GltfMaterialTexture? texture, out JObject? khrTransformExtension)
   {
      if (texture?.HasTransformation != true)
      {
         khrTransformExtension = null;
         return false;
      }

      AddKhronosTextureExtension();
      (double scaleU, double scaleV, double angle) = GltfTextureTransformationHelper.DecomposeTransformation(texture.Transformation);
      JObject khrTransformExtensionObject = new JObject();
      khrTransformExtensionObject.Add(GltfExtensionFields.KhronosTextureTransformationScale, new JArray(scaleU, scaleV));
      khrTransformExtensionObject.Add(GltfExtensionFields.KhronosTextureTransformationRotation, new JValue(angle));
      khrTransformExtension = khrTransformExtensionObject;

      return true;
   }

   /// <summary>
   /// Adds the texture-transform extension to both extensionsUsed and extensionsRequired, creating
   /// either array if it is missing. An existing entry is found by string comparison, so each array
   /// keeps a single copy.
   /// </summary>
   private void AddKhronosTextureExtension()
   {
      void AddIfDoesNotContain(string extensionArrayField, string value)
      {
         var extensionUsedArray = (JArray?)_gltf[extensionArrayField];
         if (extensionUsedArray == null)
         {
            extensionUsedArray = [];
            extensionUsedArray.Add(value);
            _gltf[extensionArrayField] = extensionUsedArray;
         }
         else
         {
            var entries = extensionUsedArray.Select(e => e.ToString());
            if (!entries.Contains(value))
               extensionUsedArray.Add(value);
         }
      }
      AddIfDoesNotContain(GltfFields.ExtensionsUsed, GltfExtensionFields.KhronosTextureTransformExtension);
      AddIfDoesNotContain(GltfFields.ExtensionsRequired, GltfExtensionFields.KhronosTextureTransformExtension);
   }
}

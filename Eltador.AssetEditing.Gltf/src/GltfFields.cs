/*
 * Holds the standard glTF 2.0 JSON property names and vertex attribute semantics used to navigate
 * and edit the parsed tree.
 */
using Newtonsoft.Json;

namespace Eltador.AssetEditing.Gltf;

public static class GltfFields
{
   /// <summary>
   /// Attribute semantics are upper case, unlike property keys.
   /// </summary>
   public const string AccessorPositionAttribute = "POSITION";
   public const string Attributes = "attributes";
   public const string BaseColorFactor = "baseColorFactor";
   public const string BaseColorTexture = "baseColorTexture";
   public const string Children = "children";
   public const string Color0 = "COLOR_0";
   public const string DoubleSided = "doubleSided";
   public const string EmissiveFactor = "emissiveFactor";
   public const string Extensions = "extensions";
   public const string ExtensionsRequired = "extensionsRequired";
   public const string ExtensionsUsed = "extensionsUsed";
   public const string ImageUri = "uri";
   public const string Images = "images";
   /// <summary>
   /// MaterialName and NodeName both map to name, because glTF uses the same key on every named
   /// object.
   /// </summary>
   public const string MaterialName = "name";
   /// <summary>
   /// GltfExportTextureData.WriteToGltf writes "index" as a literal, so these two must stay equal.
   /// </summary>
   public const string MaterialTextureIndex = "index";
   public const string Materials = "materials";
   public const string Matrix = "matrix";
   public const string Meshes = "meshes";
   public const string MetallicFactor = "metallicFactor";
   public const string NodeName = "name";
   public const string Nodes = "nodes";
   public const string Normals = "NORMAL";
   public const string NormalTexture = "normalTexture";
   public const string PbrMetallicRoughness = "pbrMetallicRoughness";
   public const string Primitives = "primitives";
   /// <summary>
   /// rotation and scale match the KHR_texture_transform keys of the same names.
   /// </summary>
   public const string Rotation = "rotation";
   public const string RoughnessFactor = "roughnessFactor";
   public const string Samplers = "samplers";
   public const string Scale = "scale";
   public const string Scenes = "scenes";
   public const string TextureCoordinates = "TEXCOORD_0";
   public const string TextureSampler = "sampler";
   public const string TextureSource = "source";
   public const string Textures = "textures";
}

/*
 * Bundles a material and its texture bytes into an in-memory zip and reads such a zip back.
 * Packing works on a copy of the material: it flattens texture paths to bare file names and
 * numbers any clashing names. It then points the copy's texture references at the new names and
 * writes one JSON entry plus one entry per texture. Unpacking takes the first .json entry as the
 * material and returns every other entry's bytes keyed by entry name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Eltador.FileFormats.ExchangeableMaterials
{
  public static class ExchangeableMaterialPacker
  {
    public static Byte[] PackMaterialPackage(ExchangeableMaterial material, Dictionary<String, Byte[]> textures)
    {
      ( ExchangeableMaterial, Dictionary<String, Byte[]> ) adjustedMaterial = AdjustTexturePathsToPackageFormat(material, textures);

      String serializedMaterial = ExchangeableMaterialSerializer.Serialize(adjustedMaterial.Item1);

      using (MemoryStream memoryStream = new MemoryStream())
      {
        // leaveOpen is true so memoryStream survives disposal of the archive, which is when the
        // zip's central directory gets written; the bytes are read only after this block closes.
        using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
        {
          // The entry name comes from the caller's material Name; the writer closes the entry
          // stream before any texture entry is created.
          using (StreamWriter writer = new StreamWriter(archive.CreateEntry(material.Name + "." + "json").Open()))
          {
            writer.Write(serializedMaterial);
          }

          foreach (KeyValuePair<String, Byte[]> file in adjustedMaterial.Item2)
          {
            using (Stream entryStream = archive.CreateEntry(file.Key).Open())
            {
              entryStream.Write(file.Value, 0, file.Value.Length);
            }
          }
        }

        memoryStream.Seek(0, SeekOrigin.Begin);

        return memoryStream.ToArray();
      }
    }

    /// <summary>
    /// Returns a renamed copy and a new dictionary, leaving the caller's material and texture
    /// dictionary untouched.
    /// </summary>
    private static ( ExchangeableMaterial, Dictionary<String, Byte[]> ) AdjustTexturePathsToPackageFormat(ExchangeableMaterial exchangeableMaterial, Dictionary<String, Byte[]> textureFiles)
    {
      ExchangeableMaterial material = CopyMaterial(exchangeableMaterial);

      Dictionary<String, Byte[]> adjustedTextureFiles = new Dictionary<String, Byte[]>();

      Dictionary<String, String> adjustedTextureFilenames = textureFiles.ToDictionary(kv => kv.Key, kv => Path.GetFileName(kv.Key));

      // Fix conflicting filenames.
      // Only image file paths have to be unique, so fixing texture filenames to fix conflicts with image files is enough.
      {
        // Collects every path whose bare name occurs more than once, first occurrence included, so
        // all of them get numbered. Example: a/wood.png and b/wood.png both land here; the first
        // becomes wood1.png, then the second finds wood1.png taken and becomes wood2.png.
        List<String> duplicatedTextureFilenames = textureFiles.Keys.Where(k => adjustedTextureFilenames.Values.Count(v => v == adjustedTextureFilenames[k]) > 1).ToList();

        foreach (String texturePath in duplicatedTextureFilenames)
        {
          String filenameRoot = Path.GetFileNameWithoutExtension(adjustedTextureFilenames[texturePath]);
          String extension = Path.GetExtension(adjustedTextureFilenames[texturePath]);

          Int32 counter = 0;
          String replacementFilename;
          do
          {
            replacementFilename = $"{filenameRoot}{++counter}{extension}";
          } while (adjustedTextureFilenames.ContainsValue(replacementFilename));

          adjustedTextureFilenames[texturePath] = replacementFilename;
        }
      }

      // Adjust filepaths in the material to fit new filenames.
      // CollectTextures() usually returns in-object references. This means that the following modifications directly modify the values in the material object.
      foreach (ExchangeableMaterialTexture texture in CollectTextures(material))
      {
        if (String.IsNullOrEmpty(texture.File))
          continue;

        // Matching needs texture.File to equal the dictionary key exactly; a reference with no
        // matching key keeps its old value.
        if (adjustedTextureFilenames.TryGetValue(texture.File, out String newFilename))
          texture.File = newFilename;
      }

      // Assemble an adjusted texture file dictionary.
      foreach (KeyValuePair<String, String> kv in adjustedTextureFilenames)
      {
        // Keys are the new bare names, values the original bytes looked up by original path.
        adjustedTextureFiles.Add(kv.Value, textureFiles[kv.Key]);
      }

      return (material, adjustedTextureFiles);
    }

    private static List<ExchangeableMaterialTexture> CollectTextures(ExchangeableMaterial exchangeableMaterial)
    {
      List<ExchangeableMaterialTexture> textures = new List<ExchangeableMaterialTexture>();

      if (exchangeableMaterial.DiffuseTexture != null)
        textures.Add(exchangeableMaterial.DiffuseTexture);

      if (exchangeableMaterial.MaskTexture != null)
        textures.Add(exchangeableMaterial.MaskTexture);

      if (exchangeableMaterial.BumpTexture != null)
        textures.Add(exchangeableMaterial.BumpTexture);

      if (exchangeableMaterial.RoughnessTexture != null)
        textures.Add(exchangeableMaterial.RoughnessTexture);

      return textures;
    }

    public static ExchangeableMaterialPackage UnpackMaterialPackage(Stream packageStream)
    {
      using (ZipArchive archive = new ZipArchive(packageStream))
      {
        // The first entry whose name ends in .json, in any letter case, is taken as the material
        // description.
        ZipArchiveEntry mainEntry = archive.Entries.FirstOrDefault(e => e.Name.EndsWith($".json", StringComparison.InvariantCultureIgnoreCase));

        if (mainEntry == null)
          throw new ArgumentException("Material package does not contain main description file.");

        ExchangeableMaterial material;
        using (StreamReader reader = new StreamReader(mainEntry.Open()))
        {
          // Uses the sanitizing Deserialize, so files with older key names or an UNDEFINED bump
          // map kind still load.
          material = ExchangeableMaterialSerializer.Deserialize(reader.ReadToEnd());
        }

        if (material == null)
          throw new ArgumentException("Failed to deserialize main material description file.");

        Dictionary<String, Byte[]> files = new Dictionary<String, Byte[]>();
        foreach (ZipArchiveEntry entry in archive.Entries.Where(e => e != mainEntry))
        {
          using (Stream stream = entry.Open())
          {
            using (MemoryStream memoryStream = new MemoryStream())
            {
              stream.CopyTo(memoryStream);

              // Keyed by entry.Name, which drops any folder part of the entry path.
              files.Add(entry.Name, memoryStream.ToArray());
            }
          }
        }

        return new ExchangeableMaterialPackage(material, files);
      }
    }

    /// <summary>
    /// Round-trips through JSON to produce an independent copy whose texture objects can be edited
    /// without touching the original.
    /// </summary>
    private static ExchangeableMaterial CopyMaterial(ExchangeableMaterial exchangeableMaterial)
    {
      return ExchangeableMaterialSerializer.DeserializeUnsanitized(ExchangeableMaterialSerializer.Serialize(exchangeableMaterial));
    }
  }
}

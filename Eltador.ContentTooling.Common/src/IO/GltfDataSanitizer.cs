/*
 * Prepares GltfData for use. Source models lose a _phys suffix on their glTF and buffer names and
 * get cleaned, filled-in and unique material names. Collision models gain that suffix and lose
 * their materials, textures and images. Each step returns a new GltfData only when it changed
 * something and otherwise hands back its input, so the public methods chain steps by reassigning
 * sourceGltfData. Renaming the glTF changes only its Name, while renaming the buffer also rewrites
 * the glTF data through GltfBufferUtility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Eltador.AssetEditing.Gltf;
using Eltador.ExtensionMethods;
using Eltador.FileFormats;
using glTFLoader;
using glTFLoader.Schema;
using Mesh = glTFLoader.Schema.Mesh;

namespace Eltador.ContentTooling.Common.IO
{
    public static class GltfDataSanitizer
    {
        /// <summary>
        /// Matches any single character the platform rejects in file names; used to strip such
        /// characters from material names.
        /// </summary>
        private static readonly Regex InvalidNameRegex = new Regex(
            "[" + new string(Path.GetInvalidFileNameChars()) + "]", RegexOptions.Compiled);

        public static GltfData SanitizeSourceGltfData(GltfData sourceGltfData)
        {
            if (TrySanitizeFilename(sourceGltfData.Name, out string sanitizedName))
            {
                sourceGltfData = RenameGltf(sourceGltfData, sanitizedName);
            }

            // The buffer rename runs before material sanitizing, so the material step works on the
            // glTF data produced by the rename.
            if (TrySanitizeFilename(sourceGltfData.BufferName, out string sanitizedBufferName))
            {
                sourceGltfData = RenameBuffer(sourceGltfData, sanitizedBufferName);
            }

            // Name and buffer are kept; only the glTF data is replaced by the re-saved model.
            if (TrySanitizeMaterialData(sourceGltfData.Data, out byte[] sanitizedGltfData))
            {
                sourceGltfData = new GltfData(sourceGltfData.Name, sanitizedGltfData, sourceGltfData.BufferName,
                    sourceGltfData.BufferData.ToArray());
            }

            return sourceGltfData;
        }

        public static GltfData SanitizeCollisionGltfData(GltfData sourceGltfData)
        {
            if (TrySanitizeCollider(sourceGltfData.Name, out string sanitizedName))
            {
                sourceGltfData = RenameGltf(sourceGltfData, sanitizedName);
            }

            if (TrySanitizeCollider(sourceGltfData.BufferName, out string sanitizedBufferName))
            {
                sourceGltfData = RenameBuffer(sourceGltfData, sanitizedBufferName);
            }

            // Runs whether or not a rename happened; it changes nothing when the model has no
            // materials.
            sourceGltfData = StripMaterials(sourceGltfData);

            return sourceGltfData;
        }

        private static GltfData StripMaterials(GltfData data)
        {
            using (var gltfDataStream = new ByteListStream(data.Data))
            {
                Gltf gltfModel = AssetEditing.Gltf.GltfLoader.Load(gltfDataStream);
                if (gltfModel.Materials?.Any() == true)
                {
                    // Primitives drop their material index, so none refers into the arrays cleared
                    // below.
                    foreach (var primitive in gltfModel.Meshes.SelectMany(m => m.Primitives))
                    {
                        primitive.Material = null;
                    }

                    // The image, texture and material arrays are each cleared.
                    gltfModel.Images = null;
                    gltfModel.Textures = null;
                    gltfModel.Materials = null;

                    using (var stream = new MemoryStream())
                    {
                        Interface.SaveModel(gltfModel, stream);
                        // The model is re-saved only when it had materials; otherwise the input is
                        // returned unchanged.
                        data = new GltfData(data.Name, stream.ToArray(), data.BufferName, data.BufferData.ToArray());
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Only the Name changes; the glTF data and buffer bytes are copied into the new instance
        /// as they are.
        /// </summary>
        private static GltfData RenameGltf(GltfData data, string gltfName)
        {
            return new GltfData(gltfName, data.Data.ToArray(), data.BufferName,
                data.BufferData.ToArray());
        }

        private static GltfData RenameBuffer(GltfData data, string bufferName)
        {
            using (var gltfDataStream = new ByteListStream(data.Data))
            using (var outputStream = new MemoryStream())
            {
                GltfBufferUtility.ChangeBufferFileName(gltfDataStream, outputStream, bufferName);
                return new GltfData(data.Name, outputStream.ToArray(), bufferName, data.BufferData.ToArray());
            }
        }

        /// <summary>
        /// Returns true with the re-saved glTF only when some material name changed; no materials,
        /// or names already valid, give false and null.
        /// </summary>
        private static bool TrySanitizeMaterialData(IReadOnlyList<byte> gltfData, out byte[] sanitizedGltfData)
        {
            using (var gltfDataStream = new ByteListStream(gltfData))
            {
                Gltf gltfModel = AssetEditing.Gltf.GltfLoader.Load(gltfDataStream);
                if (gltfModel.Materials?.Any() != true)
                {
                    sanitizedGltfData = null;
                    return false;
                }

                bool wasSanitized = false;

                // Materials without a name are skipped here; the next step names them.
                foreach (var material in gltfModel.Materials.Where(m => m.Name != null).ToArray())
                {
                    var invalidNameFreeName = InvalidNameRegex.Replace(material.Name, string.Empty);
                    if (material.Name != invalidNameFreeName)
                    {
                        material.Name = invalidNameFreeName;
                        wasSanitized = true;
                    }
                }

                // This also catches names left empty after stripping invalid characters. Example:
                // two such materials become Unnamed material 1 and Unnamed material 2.
                var unnamedMaterials = gltfModel.Materials.Where(m => string.IsNullOrEmpty(m.Name)).ToList();
                if (unnamedMaterials.Any())
                {
                    int namingIndex = 0;
                    unnamedMaterials.ForEach(m => m.Name = $"Unnamed material {++namingIndex}");
                    wasSanitized = true;
                }

                // Duplicated Materials
                var materialNameOwner = new Dictionary<string, Material>();
                // Each name maps to the last material holding it, so that one keeps its name and
                // the earlier ones count as duplicates.
                gltfModel.Materials.ForEach(m => materialNameOwner[m.Name] = m);
                var duplicatedMaterials = gltfModel.Materials.Where(m => materialNameOwner[m.Name] != m).ToList();
                // Example: three materials named Steel. The third keeps Steel and the first
                // becomes Steel 1; for the second, Steel 1 is now in the dictionary, so it becomes
                // Steel 2.
                foreach (var material in duplicatedMaterials)
                {
                    int counter = 0;
                    string uniqueName;
                    do
                    {
                        uniqueName = $"{material.Name} {++counter}";
                    } while (materialNameOwner.ContainsKey(uniqueName));

                    material.Name = uniqueName;
                    materialNameOwner[uniqueName] = material;
                    wasSanitized = true;
                }

                if (wasSanitized)
                {
                    using (var stream = new MemoryStream())
                    {
                        Interface.SaveModel(gltfModel, stream);
                        sanitizedGltfData = stream.ToArray();
                    }

                    return true;
                }
            }

            sanitizedGltfData = null;
            return false;
        }

        /// <summary>
        /// Removes a trailing _phys from the base name: house_phys.gltf becomes house.gltf and
        /// returns true, while house.gltf returns false with null. Any directory part is not kept.
        /// </summary>
        internal static bool TrySanitizeFilename(string filename, out string sanitizedFileName)
        {
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
            var extension = Path.GetExtension(filename);

            if (nameWithoutExtension.EndsWith("_phys"))
            {
                sanitizedFileName = nameWithoutExtension.Substring(0, nameWithoutExtension.Length - "_phys".Length) + extension;
                return true;
            }

            sanitizedFileName = null;
            return false;
        }

        /// <summary>
        /// The reverse of TrySanitizeFilename: house.bin becomes house_phys.bin, and a name already
        /// ending in _phys returns false with null.
        /// </summary>
        internal static bool TrySanitizeCollider(string filename, out string sanitizedFileName)
        {
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
            var extension = Path.GetExtension(filename);

            if (!nameWithoutExtension.EndsWith("_phys"))
            {
                sanitizedFileName = nameWithoutExtension + "_phys" + extension;
                return true;
            }

            sanitizedFileName = null;
            return false;
        }
    }
}

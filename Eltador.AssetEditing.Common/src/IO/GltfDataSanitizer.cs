/*
 * Prepares glTF data for import either as a source model or as a collision model. Each entry point
 * chains steps, and a step returns a new GltfData only when it changes something. The glTF and
 * buffer names are adjusted for the source suffix in ConstStrings, and a changed buffer name is
 * also written into the JSON's buffer reference. The JSON is then loaded with glTFLoader so its
 * materials can be rewritten. Source data keeps its materials, with names made file-name-safe,
 * non-empty and unique, while collision data loses every material, texture and image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Eltador.AssetEditing.Gltf;
using glTFLoader;
using glTFLoader.Schema;

namespace Eltador.AssetEditing.Common.IO
{
    /// <summary>
    /// Adds or removes the source suffix of glTF and buffer file names and corrects duplicate and invalid material names.
    /// </summary>
    public static class GltfDataSanitizer
    {
        /// <summary>
        /// Matches one or more whitespaces, punctuation chars or invalid file name chars.
        /// </summary>
        private static readonly Regex ReplaceFileNamePattern = new Regex(@"[\s\p{P}" + string.Concat(Path.GetInvalidFileNameChars()) + @"]+",
                                                                        RegexOptions.Compiled);

        /// <summary>
        /// The buffer step runs before the material step, so material names are fixed in JSON that
        /// already refers to the renamed buffer.
        /// </summary>
        public static GltfData SanitizeSourceGltfData(GltfData sourceGltfData)
        {
            if (GltfDataSanitizer.AddGltfSuffix(sourceGltfData.Name, out string sanitizedGltfFile))
            {
                sourceGltfData = GltfDataSanitizer.RenameGltfFile(sourceGltfData, sanitizedGltfFile);
            }

            if (GltfDataSanitizer.AddGltfSuffix(sourceGltfData.BufferName, out string sanitizedBufferFile))
            {
                sourceGltfData = GltfDataSanitizer.UpdateBufferInGltfData(sourceGltfData, sanitizedBufferFile);
            }

            // On false, newGltfData is null and the data from the earlier steps is kept.
            if (GltfDataSanitizer.ReplaceInvalidData(sourceGltfData.Data, out var newGltfData))
            {
                sourceGltfData = new GltfData(
                    sourceGltfData.Name,
                    newGltfData,
                    sourceGltfData.BufferName,
                    sourceGltfData.BufferData.ToArray());
            }

            return sourceGltfData;
        }

        /// <summary>
        /// Appends the suffix to either name that lacks it, then strips the materials.
        /// </summary>
        public static GltfData SanitizeCollisionGltfData(GltfData sourceGltfData)
        {
            if (GltfDataSanitizer.RemoveGltfSuffix(sourceGltfData.Name, out string sanitizedGltfFile))
            {
                sourceGltfData = GltfDataSanitizer.RenameGltfFile(sourceGltfData, sanitizedGltfFile);
            }

            if (GltfDataSanitizer.RemoveGltfSuffix(sourceGltfData.BufferName, out string sanitizedBufferFile))
            {
                sourceGltfData = GltfDataSanitizer.UpdateBufferInGltfData(sourceGltfData, sanitizedBufferFile);
            }

            sourceGltfData = GltfDataSanitizer.RemoveMaterialReferences(sourceGltfData);

            return sourceGltfData;
        }

        /// <summary>
        /// Returns the input unchanged when there are no materials, even if images or textures
        /// exist.
        /// </summary>
        private static GltfData RemoveMaterialReferences(GltfData gltfData)
        {
            using (var inputStream = new ByteListStream(gltfData.Data))
            {
                var gltf = GltfLoader.Load(inputStream);

                if (gltf.Materials?.Any() != true)
                {
                    return gltfData;
                }

                // Each primitive's material index is cleared before the material array is dropped,
                // so no primitive points at a material that no longer exists.
                foreach (var primitive in gltf.Meshes.SelectMany(mesh => mesh.Primitives))
                {
                    primitive.Material = null;
                }

                // Images and textures are dropped along with the materials, and the binary buffer
                // is copied over unchanged.
                gltf.Images = null;
                gltf.Textures = null;
                gltf.Materials = null;

                using (var outputStream = new MemoryStream())
                {
                    gltf.SaveModel(outputStream);
                    return new GltfData(
                        gltfData.Name,
                        outputStream.ToArray(),
                        gltfData.BufferName,
                        gltfData.BufferData.ToArray());
                }
            }
        }

        private static GltfData RenameGltfFile(GltfData gltfData, string sanitizedGltfFile)
        {
            return new GltfData(
                sanitizedGltfFile,
                gltfData.Data.ToArray(),
                gltfData.BufferName,
                gltfData.BufferData.ToArray());
        }

        /// <summary>
        /// Only the buffer's name changes: ChangeBufferFileName rewrites the buffer file reference
        /// in the JSON, and the buffer bytes are copied unchanged.
        /// </summary>
        private static GltfData UpdateBufferInGltfData(GltfData gltfData, string sanitizedBufferFile)
        {
            using (var inputStream = new ByteListStream(gltfData.Data))
            using (var outputStream = new MemoryStream())
            {
                GltfBufferUtility.ChangeBufferFileName(inputStream, outputStream, sanitizedBufferFile);

                return new GltfData(
                    gltfData.Name,
                    outputStream.ToArray(),
                    sanitizedBufferFile,
                    gltfData.BufferData.ToArray());
            }
        }

        /// <summary>
        /// Removes invalid chars from material names and replaces empty and duplicate material names.
        /// </summary>
        /// <param name="gltfData">Byte array of a glTF JSON string.</param>
        /// <param name="newGltfData">Byte array of a glTF JSON string with corrected material names.</param>
        /// <returns>True if the material names were corrected, false otherwise.</returns>
        private static bool ReplaceInvalidData(IReadOnlyList<byte> gltfData, out byte[] newGltfData)
        {
            using (var inputStream = new ByteListStream(gltfData))
            {
                var gltf = GltfLoader.Load(inputStream);

                if (gltf.Materials?.Any() != true)
                {
                    newGltfData = null;
                    return false;
                }

                // Records whether any of the three passes changed a name, because the model is
                // re-serialized only in that case.
                var replacedSomething = false;

                //remove/replace invalid file name chars in material names
                foreach (var material in gltf.Materials.Where(material => material.Name != null).ToArray())
                {
                    // Removes runs of whitespace, punctuation and invalid file name characters, so
                    // "Oak_Wood-2" becomes "OakWood2". A name made only of such characters, like
                    // "--", becomes empty and is caught by the next pass.
                    var newMaterialName = GltfDataSanitizer.ReplaceFileNamePattern.Replace(material.Name, string.Empty);
                    if (material.Name != newMaterialName)
                    {
                        material.Name = newMaterialName;
                        replacedSomething = true;
                    }
                }

                //find empty material names and set default name
                var emptyMaterials = gltf.Materials.Where(material => string.IsNullOrEmpty(material.Name)).ToList();
                if (emptyMaterials.Any())
                {
                    var counter = 0;
                    // Default names are numbered from 1 in list order and are not checked against
                    // existing names; any clash is resolved by the duplicate pass below.
                    emptyMaterials.ForEach(material => { material.Name = string.Format(ConstStrings.DefaultMaterialNamePattern, ++counter); });
                    replacedSomething = true;
                }

                //fix duplicate name errors
                var materialsByName = new Dictionary<string, Material>();
                // A later material overwrites an earlier one with the same name, so the dictionary
                // keeps the last material of each name and every earlier one counts as a
                // duplicate.
                gltf.Materials.ForEachItem(material => materialsByName[material.Name] = material);
                var duplicateMaterials = gltf.Materials.Where(material => materialsByName[material.Name] != material).ToList();
                // With three materials named "Wood", the last keeps its name. The first gets the
                // suffix pattern with 1, and the second finds that name taken, so it tries 1 and
                // then 2.
                foreach (var material in duplicateMaterials)
                {
                    // The counter restarts for each duplicate and rises until the generated name
                    // is free. Adding each new name to the dictionary keeps later duplicates from
                    // reusing it.
                    var fileNameCounter = 0;
                    string materialName;
                    do
                    {
                        materialName = string.Format(ConstStrings.GltfMaterialNameSuffixPattern, material.Name, ++fileNameCounter);
                    } while (materialsByName.ContainsKey(materialName));

                    material.Name = materialName;

                    materialsByName[materialName] = material;
                    replacedSomething = true;
                }

                if (replacedSomething)
                {
                    using (var outputStream = new MemoryStream())
                    {
                        gltf.SaveModel(outputStream);
                        newGltfData = outputStream.ToArray();
                    }

                    return true;
                }
            }

            newGltfData = null;
            return false;
        }

        /// <summary>
        /// Returns true with ConstStrings.GltfSuffixSource removed when the name without extension
        /// ends with it, and false with null otherwise. Replace removes every occurrence of the
        /// suffix, not only the trailing one. The directory part is not kept, so "dir/chair" plus
        /// the suffix plus ".gltf" gives "chair.gltf".
        /// </summary>
        internal static bool AddGltfSuffix(string sourceGltfFile, out string sanitizedGltfFile)
        {
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(sourceGltfFile);

            var extension = Path.GetExtension(sourceGltfFile);

            if (fileNameWithoutExtension.EndsWith(ConstStrings.GltfSuffixSource))
            {
                sanitizedGltfFile = fileNameWithoutExtension.Replace(ConstStrings.GltfSuffixSource, "") + extension;
                return true;
            }

            sanitizedGltfFile = null;
            return false;
        }

        /// <summary>
        /// When the name without extension does not end with ConstStrings.GltfSuffixSource, inserts
        /// it before the extension and returns true; otherwise returns false with null. As above,
        /// any directory part is dropped.
        /// </summary>
        internal static bool RemoveGltfSuffix(string sourceGltfFile, out string sanitizedGltfFile)
        {
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(sourceGltfFile);

            var extension = Path.GetExtension(sourceGltfFile);

            if (!fileNameWithoutExtension.EndsWith(ConstStrings.GltfSuffixSource))
            {
                sanitizedGltfFile = fileNameWithoutExtension + ConstStrings.GltfSuffixSource + extension;
                return true;
            }

            sanitizedGltfFile = null;
            return false;
        }
    }
}

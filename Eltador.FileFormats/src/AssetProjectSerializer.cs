using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;

namespace Eltador.FileFormats
{
    /// <summary>
    /// Writes and reads an asset project (.assetpkg) as a zip: Projectinfo.json and Output.zip at the root, the
    /// outline and thumbnail under MetaData/, the source and collision models (glTF and buffer) and the material
    /// packages under ModelData/, and files under Attachments/.
    /// </summary>
    public static class AssetProjectSerializer
    {
        private const string ProjectInfoFile = "Projectinfo.json";
        private const string OutputArchiveFile = "Output.zip";
        private const string OutlineFile = "MetaData/AssetOutline.json";
        private const string ThumbnailFile = "MetaData/AssetThumbnail.jpg";
        private const string SourceModelFolder = "ModelData/SourceModel/";
        private const string CollisionModelFolder = "ModelData/CollisionModel/";
        private const string GltfFolder = "Gltf/";
        private const string BufferFolder = "Buffer/";
        private const string MaterialPackagesFolder = "ModelData/MaterialPackages/";
        private const string AttachmentsFolder = "Attachments/";

        private static readonly JsonSerializer JsonSerializer = new();

        /// <summary>
        /// Writes the whole project to the stream, which is left open.
        /// </summary>
        public static void Serialize(AssetProject assetProject, Stream stream)
        {
            using var archive = new ZipArchive(stream, ZipArchiveMode.Create, true);

            // ZipArchive in Create mode allows one open entry stream at a time, so each write
            // disposes its entry stream before the next entry is made.
            WriteJson(archive, ProjectInfoFile, assetProject.ProjectInfo);

            if (assetProject.MetaData.AssetOutline != null)
            {
                WriteJson(archive, OutlineFile, assetProject.MetaData.AssetOutline);
            }

            if (assetProject.MetaData.HasThumbnail)
            {
                WriteBytes(archive, ThumbnailFile, assetProject.MetaData.GetThumbnail());
            }

            WriteGltf(archive, SourceModelFolder, assetProject.ModelData.SourceGtlf);
            WriteGltf(archive, CollisionModelFolder, assetProject.ModelData.PhysGtlf);

            foreach (AssetMaterialPackage materialPackage in assetProject.ModelData.MaterialPackages.Values)
            {
                WriteBytes(archive, MaterialPackagesFolder + materialPackage.Filename, materialPackage.GetStream());
            }

            if (assetProject.OutputData.HasData)
            {
                WriteBytes(archive, OutputArchiveFile, assetProject.OutputData.GetStream());
            }

            foreach (AssetAttachment attachment in assetProject.Attachments.Values)
            {
                WriteBytes(archive, AttachmentsFolder + attachment.Filename, attachment.GetStream());
            }
        }

        /// <summary>
        /// Reads the whole project from the stream, which is left open.
        /// </summary>
        public static AssetProject Deserialize(Stream stream) => Deserialize(stream, true);

        /// <summary>
        /// Reads the project info, the outline, the thumbnail and the attachments (such as the meta info), but not
        /// the models, the material packages and the output, for listing projects quickly.
        /// </summary>
        public static AssetProject DeserializeMetadataOnly(Stream stream) => Deserialize(stream, false);

        private static AssetProject Deserialize(Stream stream, bool withModelData)
        {
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read, true);

            ZipArchiveEntry projectInfoEntry = archive.GetEntry(ProjectInfoFile)
                ?? throw new InvalidDataException($"The asset project does not contain the {ProjectInfoFile} file.");
            var assetProject = new AssetProject
            {
                ProjectInfo = ReadJson<AssetProjectInfo>(projectInfoEntry)
            };

            ZipArchiveEntry outlineEntry = archive.GetEntry(OutlineFile);
            if (outlineEntry != null)
            {
                assetProject.MetaData.AssetOutline = ReadJson<AssetOutline>(outlineEntry);
            }

            ZipArchiveEntry thumbnailEntry = archive.GetEntry(ThumbnailFile);
            if (thumbnailEntry != null)
            {
                using MemoryStream thumbnail = ReadBytes(thumbnailEntry);
                assetProject.MetaData.SetThumbnail(thumbnail);
            }

            foreach (ZipArchiveEntry entry in EntriesUnder(archive, AttachmentsFolder))
            {
                var attachment = new AssetAttachment(entry.Name);
                using MemoryStream data = ReadBytes(entry);
                attachment.SetData(data);
                assetProject.Attachments.Add(attachment.Filename, attachment);
            }

            if (!withModelData)
            {
                return assetProject;
            }

            assetProject.ModelData.SourceGtlf = ReadGltf(archive, SourceModelFolder);
            assetProject.ModelData.PhysGtlf = ReadGltf(archive, CollisionModelFolder);

            foreach (ZipArchiveEntry entry in EntriesUnder(archive, MaterialPackagesFolder))
            {
                var materialPackage = new AssetMaterialPackage(entry.Name);
                using MemoryStream data = ReadBytes(entry);
                materialPackage.SetData(data);
                assetProject.ModelData.MaterialPackages.Add(materialPackage.Filename, materialPackage);
            }

            ZipArchiveEntry outputEntry = archive.GetEntry(OutputArchiveFile);
            if (outputEntry != null)
            {
                using MemoryStream output = ReadBytes(outputEntry);
                assetProject.OutputData.SetData(output);
            }

            return assetProject;
        }

        private static void WriteGltf(ZipArchive archive, string folder, GltfData gltfData)
        {
            if (gltfData == null)
            {
                return;
            }

            WriteBytes(archive, folder + GltfFolder + gltfData.Name, new MemoryStream(gltfData.Data.ToArray()));
            WriteBytes(archive, folder + BufferFolder + gltfData.BufferName, new MemoryStream(gltfData.BufferData.ToArray()));
        }

        private static GltfData ReadGltf(ZipArchive archive, string folder)
        {
            ZipArchiveEntry gltfEntry = EntriesUnder(archive, folder + GltfFolder).SingleOrDefault();
            if (gltfEntry == null)
            {
                return null;
            }

            ZipArchiveEntry bufferEntry = EntriesUnder(archive, folder + BufferFolder).SingleOrDefault()
                ?? throw new InvalidDataException($"The asset project has no buffer for {gltfEntry.FullName}.");
            using MemoryStream gltf = ReadBytes(gltfEntry);
            using MemoryStream buffer = ReadBytes(bufferEntry);
            return new GltfData(gltfEntry.Name, gltf.ToArray(), bufferEntry.Name, buffer.ToArray());
        }

        private static IEnumerable<ZipArchiveEntry> EntriesUnder(ZipArchive archive, string folder)
        {
            // Directory entries have an empty Name and are skipped.
            return archive.Entries.Where(e => e.FullName.StartsWith(folder, StringComparison.Ordinal) && !string.IsNullOrEmpty(e.Name));
        }

        private static void WriteBytes(ZipArchive archive, string path, Stream data)
        {
            using Stream source = data;
            using Stream entryStream = archive.CreateEntry(path).Open();
            source.CopyTo(entryStream);
        }

        private static MemoryStream ReadBytes(ZipArchiveEntry entry)
        {
            // Entry streams cannot seek, and the data containers verify their data by seeking, so
            // each entry is buffered first.
            var memoryStream = new MemoryStream();
            using (Stream entryStream = entry.Open())
            {
                entryStream.CopyTo(memoryStream);
            }

            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream;
        }

        private static void WriteJson(ZipArchive archive, string path, object obj)
        {
            // Disposing the writer also closes the entry stream, which ends the entry before the
            // next one is created.
            using var streamWriter = new StreamWriter(archive.CreateEntry(path).Open());
            using JsonWriter writer = new JsonTextWriter(streamWriter);
            JsonSerializer.Serialize(writer, obj);
        }

        private static T ReadJson<T>(ZipArchiveEntry entry)
        {
            try
            {
                using var streamReader = new StreamReader(entry.Open());
                using JsonReader reader = new JsonTextReader(streamReader);
                return JsonSerializer.Deserialize<T>(reader) ?? throw new JsonSerializationException();
            }
            catch (Exception exception) when (exception is not InvalidDataException)
            {
                throw new InvalidDataException($"Error deserializing {entry.FullName}.", exception);
            }
        }
    }
}

/*
 * Writes a parametric asset project into a zip archive and reads one back from a stream. Serialize
 * hands each part to a factory that maps an entry path to a writable stream: the project info
 * JSON, per-variant metadata with outline and thumbnails under ModelData/<variant id>, the output
 * data as Output.zip, and the attachments under Attachments. Deserialize finds these parts by bare
 * entry name or by a substring of the full path, not by exact path. All JSON goes through one
 * shared serializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;

namespace Eltador.FileFormats.AssetFormat.Serialization
{
    public static class ParametricAssetProjectSerializer
    {
        private const string ProjectInfoFile = "Projectinfo.json";
        private const string OutputArchiveFile = "Output.zip";
        private const string VariantMetaDataFile = "VariantMetaData.json";
        private const string OutlineFile = "AssetOutline.json";
        private const string ThumbnailFile = "AssetThumbnail";
        private const string DownsizedThumbnailFile = "DownsizedAssetThumbnail";
        private const string Jpg = ".jpg";
        private const string Png = ".png";
        private const string ModelDataFolder = "ModelData";
        private const string AttachmentsFolder = "Attachments";

        /// <summary>
        /// One default-configured Newtonsoft serializer is reused for every JSON part written and
        /// read.
        /// </summary>
        private static readonly JsonSerializer JsonSerializer = new();

        /// <summary>
        /// Copies the bytes of the given asset project to the archive.
        /// </summary>
        public static void Serialize(ParametricAssetProject assetProject, ZipArchive archive)
            => Serialize(assetProject, path => archive.CreateEntry(path).Open());

        /// <summary>
        /// Copies the bytes of the given asset project to a stream created by the given stream factory.
        /// </summary>
        private static void Serialize(ParametricAssetProject assetProject, Func<string, Stream> streamFactory)
        {
            // Parts are written in this order. The reader searches for entries by name, so reading
            // does not depend on that order.
            SerializeProjectInfo(assetProject.ProjectInfo, streamFactory);
            SerializeVariantMetaData(assetProject.VariantMetaData, streamFactory);
            SerializeOutputData(assetProject.OutputData, streamFactory);
            SerializeAttachments(assetProject.Attachments.Values, streamFactory);
        }

        /// <summary>
        /// Deserializes the given stream and returns the resulting generic asset project.
        /// </summary>
        public static ParametricAssetProject Deserialize(Stream projectStream)
        {
            // leaveOpen is true, so disposing the archive at the end of this method leaves the
            // caller's stream open, and the caller still owns it.
            using var archive = new ZipArchive(projectStream, ZipArchiveMode.Read, true);

            //Projectinfo.json
            ParametricAssetProjectInfo projectInfo;
            try
            {
                // Single needs exactly one entry whose name contains Projectinfo.json. Zero or
                // several matches throw, and that error or any JSON error is rethrown below as
                // InvalidDataException with the cause attached.
                using var projectInfoStream = archive.Entries.Single(x => x.Name.Contains(ProjectInfoFile)).Open();

                projectInfo = ReadJsonFromStream<ParametricAssetProjectInfo>(projectInfoStream);
            }
            catch (Exception exception)
            {
                throw new InvalidDataException($"Error deserializing {ProjectInfoFile}.", exception);
            }
            

            var result = new ParametricAssetProject
            {
                ProjectInfo = projectInfo
            };

            //VariantMetaData.json
            IEnumerable<VariantMetaData> allVariantMetaData = DeserializeVariantMetaData(archive.Entries);
            // ToArray runs the lazy iterator now, while the archive is still open. Enumerating it
            // after this method returns would read from a disposed archive.
            result.VariantMetaData = allVariantMetaData.ToArray();


            //Output.zip
            try
            {
                // A missing Output.zip is allowed and gives empty CompressedData. Several matches
                // or a read failure land in the catch below, which throws a new exception without
                // keeping the original as inner exception.
                ZipArchiveEntry? outputFolderEntry = archive.Entries.SingleOrDefault(x => x.Name.Contains(OutputArchiveFile));
                result.OutputData = outputFolderEntry != null ? DeserializeOutputData(outputFolderEntry) : new CompressedData();
            }
            catch
            {
                throw new InvalidDataException($"The asset project does not contain the {OutputArchiveFile} file.");
            }

            //Attachments
            IEnumerable<ZipArchiveEntry> attachments = archive.Entries.Where(x => x.FullName.Contains(AttachmentsFolder));

            foreach (KeyValuePair<string, AssetAttachment> attachment in DeserializeAttachments(attachments))
            {
                result.Attachments.Add(attachment.Key, attachment.Value);
            }

            return result;
        }

        /// <summary>
        /// Lazy iterator that yields one VariantMetaData for each entry named VariantMetaData.json,
        /// wherever it sits. The variant's outline and thumbnails are picked from entries with the
        /// matching file name whose full path contains the variant id. With the layout
        /// SerializeVariantMetaData writes, that id is the variant's folder.
        /// </summary>
        private static IEnumerable<VariantMetaData> DeserializeVariantMetaData(IEnumerable<ZipArchiveEntry> entries)
        {
            // Keys are bare entry names without folders. Indexing a key that no entry has yields
            // an empty sequence instead of throwing.
            ILookup<string, ZipArchiveEntry> entryLookup = entries.ToLookup(e => e.Name);

            foreach (ZipArchiveEntry metaEntry in entryLookup[VariantMetaDataFile])
            {
                VariantMetaData variantMetaData;
                using (Stream metaFileStream = metaEntry.Open())
                {
                    variantMetaData = ReadJsonFromStream<VariantMetaData>(metaFileStream);
                }

                string variantId = variantMetaData.VariantId.ToString();

                // SingleOrDefault gives null when the variant has no outline. It throws if two
                // outline paths contain the same id.
                ZipArchiveEntry? outlineEntry = entryLookup[OutlineFile].SingleOrDefault(outline => outline.FullName.Contains(variantId));
                if (outlineEntry != null)
                {
                    using Stream outlineStream = outlineEntry.Open();
                    variantMetaData.AssetOutline = ReadJsonFromStream<AssetOutline>(outlineStream);
                }

                var thumbnailString = ThumbnailFile;
                var downsizedThumbnailString = DownsizedThumbnailFile;

                // The extension is decided per variant: if this variant has a PNG thumbnail it is
                // looked up as PNG, otherwise as JPG.
                if (entryLookup[$"{ThumbnailFile}{Png}"].Any(t => t.FullName.Contains(variantId)))
                {
                    thumbnailString += Png;
                    downsizedThumbnailString += Png;
                }
                else
                {
                    thumbnailString += Jpg;
                    downsizedThumbnailString += Jpg;
                }

                ZipArchiveEntry? thumbnailEntry = entryLookup[thumbnailString].SingleOrDefault(t => t.FullName.Contains(variantId));
                // A thumbnail is set only when both the full and the downsized file exist with the
                // chosen extension. If only one of them exists, the variant gets no thumbnail.
                if (thumbnailEntry != null)
                {
                    ZipArchiveEntry? downsizedThumbnailEntry = entryLookup[downsizedThumbnailString].SingleOrDefault(t => t.FullName.Contains(variantId));
                    if (downsizedThumbnailEntry != null)
                    {
                        using Stream thumbnailStream = thumbnailEntry.Open();
                        using Stream downsizedThumbnailStream = downsizedThumbnailEntry.Open();

                        variantMetaData.SetThumbnail(thumbnailStream, downsizedThumbnailStream);
                    }
                }

                yield return variantMetaData;
            }
        }

        private static CompressedData DeserializeOutputData(ZipArchiveEntry outputDataEntry)
        {
            var output = new CompressedData();

            using Stream stream = outputDataEntry.Open();
            using MemoryStream memoryStream = new();
            // The entry is copied into memory and rewound to position 0, so SetData reads it from
            // the beginning. The MemoryStream is disposed when this method returns.
            stream.CopyTo(memoryStream);
            memoryStream.Seek(0, SeekOrigin.Begin);
            output.SetData(memoryStream);

            return output;
        }

        private static Dictionary<string, AssetAttachment> DeserializeAttachments(IEnumerable<ZipArchiveEntry> allAttachmentEntries)
        {
            var attachments = new Dictionary<string, AssetAttachment>();
            foreach (ZipArchiveEntry attachmentEntry in allAttachmentEntries)
            {
                // Folder entries have an empty Name and carry no data, so they are skipped.
                if (!string.IsNullOrEmpty(attachmentEntry.Name))
                {
                    var attachment = new AssetAttachment(attachmentEntry.Name);

                    using Stream attachmentStream = attachmentEntry.Open();
                    attachment.SetData(attachmentStream);
                    // Keys are bare file names, so two attachments with the same name in different
                    // subfolders make Add throw ArgumentException.
                    attachments.Add(attachmentEntry.Name, attachment);
                }
            }

            return attachments;
        }

        private static void SerializeProjectInfo(ParametricAssetProjectInfo projectInfo, Func<string, Stream> streamFactory)
        {
            using Stream stream = streamFactory(ProjectInfoFile);
            WriteJsonToStream(projectInfo, stream);
        }

        private static void SerializeVariantMetaData(VariantMetaData[] variantMetaData, Func<string, Stream> streamFactory)
        {
            foreach (VariantMetaData meta in variantMetaData)
            {
                string variantId = meta.VariantId.ToString();

                using Stream metaFileStream = streamFactory(Path.Combine(ModelDataFolder, variantId, VariantMetaDataFile));
                WriteJsonToStream(meta, metaFileStream);

                if (meta.AssetOutline != null)
                {
                    using Stream outlineStream = streamFactory(Path.Combine(ModelDataFolder, variantId, OutlineFile));
                    WriteJsonToStream(meta.AssetOutline, outlineStream);
                }

                if (meta.HasThumbnail)
                {
                    var thumbnailString = ThumbnailFile;
                    var downsizedString = DownsizedThumbnailFile;

                    // The extension follows the format of the full-size thumbnail only. The
                    // downsized image is stored under the same extension whatever its own bytes
                    // are.
                    if (DataFormatVerifier.IsPngData(meta.GetThumbnail()))
                    {
                        thumbnailString += Png;
                        downsizedString += Png;
                    }
                    else
                    {
                        thumbnailString += Jpg;
                        downsizedString += Jpg;
                    }

                    CopyThumbnail(meta.GetThumbnail(), thumbnailString);
                    CopyThumbnail(meta.GetDownsizedThumbnail(), downsizedString);
                }

                // Opens an entry in this variant's folder and copies the given stream into it from
                // that stream's current position. It then disposes the given stream as well.
                void CopyThumbnail(MemoryStream thumbStream, string fileName)
                {
                    using Stream entryStream = streamFactory(Path.Combine(ModelDataFolder, variantId, fileName));
                    using MemoryStream stream = thumbStream;
                    stream.CopyTo(entryStream);
                }
            }
        }

        private static void SerializeOutputData(CompressedData outputData, Func<string, Stream> streamFactory)
        {
            // Without data no Output.zip is written; Deserialize then yields empty output data.
            if (outputData.HasData)
            {
                using Stream entryStream = streamFactory(OutputArchiveFile);
                using Stream stream = outputData.GetStream();
                stream.CopyTo(entryStream);
            }
        }

        private static void SerializeAttachments(IEnumerable<AssetAttachment> attachments, Func<string, Stream> streamFactory)
        {
            foreach (AssetAttachment attachment in attachments)
            {
                using Stream entryStream = streamFactory(Path.Combine(AttachmentsFolder, attachment.Filename));
                using Stream stream = attachment.GetStream();
                stream.CopyTo(entryStream);
            }
        }

        private static void WriteJsonToStream(object obj, Stream stream)
        {
            // Disposing the StreamWriter also closes the target stream, so each JSON entry stream
            // is closed here. By default StreamWriter writes UTF-8 without a byte order mark.
            using var streamWriter = new StreamWriter(stream);
            using JsonWriter writer = new JsonTextWriter(streamWriter);
            JsonSerializer.Serialize(writer, obj);
        }

        private static T ReadJsonFromStream<T>(Stream stream)
        {
            using var streamReader = new StreamReader(stream);
            using JsonReader reader = new JsonTextReader(streamReader);
            // A JSON null literal deserializes to null, which is turned into a
            // JsonSerializationException, so callers never get a null object back.
            return JsonSerializer.Deserialize<T>(reader) ?? throw new JsonSerializationException();
        }
    }
}

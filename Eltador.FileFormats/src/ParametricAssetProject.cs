/*
 * Assembles a parametric asset project from validated project info, one metadata record per
 * variant, the asset package serialized as compressed data, and attachments keyed by filename. The
 * constructor first checks that the info and the package share an ID and that the info declares
 * format version 2 or higher, then stores anything. PackageToCompressedData serializes the package
 * into an in-memory zip archive. Each name the serializer asks for becomes a new entry. The
 * rewound stream is then handed to CompressedData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Eltador.FileFormats.AssetFormat;
using Eltador.FileFormats.AssetFormat.Serialization;

namespace Eltador.FileFormats
{
    public class ParametricAssetProject
    {
        public required ParametricAssetProjectInfo ProjectInfo { get; set; }

        public VariantMetaData[] VariantMetaData { get; set; } = Array.Empty<VariantMetaData>();

        /// <remarks>
        /// Mutable to allow for deserialization
        /// </remarks>
        public CompressedData OutputData { get; set; } = new CompressedData();

        public Dictionary<string, AssetAttachment> Attachments { get; } = new Dictionary<string, AssetAttachment>();

        public ParametricAssetProject() { }

        public ParametricAssetProject(ParametricAssetProjectInfo projectInfo, AssetPackage assetPackage, IEnumerable<VariantMetaData>? variantMetaData = null, IEnumerable<AssetAttachment>? attachments = null)
        {
            if (assetPackage.Id != projectInfo.Id)
            {
                throw new ArgumentException("projectInfo and assetPackage have different IDs.");
            }
            if (projectInfo.ProjectFormatVersion < 2)
            {
                throw new ArgumentException("Incorrect project format.");
            }

            ProjectInfo = projectInfo;

            // Copy instead of referencing to not alter the data from the outside after construction.
            // Also ensure that every variant has metaData.
            Dictionary<Guid, VariantMetaData> variantMetaByGuid = (variantMetaData ?? Array.Empty<VariantMetaData>()).ToDictionary(md => md.VariantId);
            foreach (AssetVariant variant in assetPackage.AssetDefinition.Variants)
            {
                if (!variantMetaByGuid.ContainsKey(variant.Id))
                {
                    // For example, package variants A and B with metadata only for A yield records
                    // for both, and B's record is empty.
                    variantMetaByGuid[variant.Id] = new VariantMetaData() { VariantId = variant.Id };
                }
            }
            VariantMetaData = variantMetaByGuid.Values.ToArray();

            OutputData = PackageToCompressedData(assetPackage);

            if (attachments != null)
            {
                foreach (AssetAttachment attachment in attachments)
                {
                    // Add throws on a duplicate Filename instead of overwriting the earlier
                    // attachment.
                    Attachments.Add(attachment.Filename, attachment);
                }
            }
        }

        public static CompressedData PackageToCompressedData(AssetPackage assetPackage)
        {
            using MemoryStream ms = new MemoryStream();
            // leaveOpen is true so ms outlives the archive; the archive must be disposed before ms
            // is read so that its central directory is written.
            using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                AssetPackageSerializer.Serialize(assetPackage, n => archive.CreateEntry(n).Open());
            }

            ms.Seek(0, SeekOrigin.Begin);
            CompressedData newCompressedData = new CompressedData();
            newCompressedData.SetData(ms);

            return newCompressedData;
        }
    }
}

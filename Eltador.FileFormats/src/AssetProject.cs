using Eltador.FileFormats.AssetFormat.Serialization;
using System.Collections.Generic;
using System.IO.Compression;

namespace Eltador.FileFormats
{
    /// <summary>
    /// Every part starts as an empty default instance, so none is null unless replaced.
    /// </summary>
    public class AssetProject
    {
        /// <summary>
        /// Includes the leading dot.
        /// </summary>
        public const string FileExtension = ".assetpkg";

        /// <remarks>
        /// Mutable to allow for updates during load.
        /// </remarks>
        public AssetProjectInfo ProjectInfo { get; set; } = new AssetProjectInfo();

        /// <remarks>
        /// Mutable to allow for updates during load.
        /// </remarks>
        public AssetMetaData MetaData { get; set; } = new AssetMetaData();

        /// <remarks>
        /// Mutable to allow for updates during load.
        /// </remarks>
        public AssetModelData ModelData { get; set; } = new AssetModelData();

        /// <remarks>
        /// Mutable to allow for deserialization.
        /// </remarks>
        public CompressedData OutputData { get; set; } = new CompressedData();

        /// <summary>
        /// Getter-only, so attachments are added in place and the dictionary itself is never
        /// replaced.
        /// </summary>
        public Dictionary<string, AssetAttachment> Attachments { get; } = new Dictionary<string, AssetAttachment>();
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Eltador.FileFormats
{
    [Serializable]
    public record VariantMetaData
    {
        public required Guid VariantId { get; init; }

        /// <summary>
        /// Not written to JSON, so the outline must be stored separately.
        /// </summary>
        [JsonIgnore]
        public AssetOutline? AssetOutline { get; set; }

        /// <summary>
        /// Never null: both constructors set these fields. Being private, Newtonsoft does not
        /// serialize them by default.
        /// </summary>
        private byte[] _thumbnailData;

        private byte[] _downsizedThumbnailData;

        [JsonIgnore]
        public bool HasThumbnail => _thumbnailData.Length != 0;

        public ThumbnailConfiguration? ThumbnailConfiguration { get; set; }

        public MemoryStream GetThumbnail()
        {
            // Don't allow changes to the buffer, so when we use the same
            // content again, it's still the same content
            return new MemoryStream(_thumbnailData, false);
        }

        public MemoryStream GetDownsizedThumbnail()
        {
            // Don't allow changes to the buffer, so when we use the same
            // downsized content again, it's still the same downsized content
            return new MemoryStream(_downsizedThumbnailData, false);
        }

        public void SetThumbnail(Stream thumbnailDataStream, Stream downsizedThumbnailDataStream)
        {
            _thumbnailData = ConvertStream(thumbnailDataStream);
            _downsizedThumbnailData = ConvertStream(downsizedThumbnailDataStream);
        }

        private static byte[] ConvertStream(Stream inputStream)
        {
            using MemoryStream memoryStream = new MemoryStream();
            // Copies from the input's current position to its end.
            inputStream.CopyTo(memoryStream);
            // Rewinds so the format checks read from the first byte.
            memoryStream.Seek(0, SeekOrigin.Begin);
            if (!DataFormatVerifier.IsJpegData(memoryStream) && !DataFormatVerifier.IsPngData(memoryStream))
                throw new ArgumentException("Data is not in jpeg or png format.");
            return memoryStream.ToArray();
        }

        public void CopyThumbnailFrom(VariantMetaData other)
        {
            // Both the full-size and the downsized thumbnail are copied.
            _thumbnailData = other._thumbnailData.ToArray();
            _downsizedThumbnailData = other._downsizedThumbnailData.ToArray();
        }

        /// <inheritdoc />
        [SetsRequiredMembers]
        protected VariantMetaData(VariantMetaData original)
        {
            VariantId = original.VariantId;
            AssetOutline = original.AssetOutline;
            _thumbnailData = original._thumbnailData;
            _downsizedThumbnailData = original._downsizedThumbnailData;
            ThumbnailConfiguration = original.ThumbnailConfiguration;
        }

        /// <inheritdoc />
        public VariantMetaData()
        {
            _thumbnailData = [];
            _downsizedThumbnailData = [];
        }
    }
}

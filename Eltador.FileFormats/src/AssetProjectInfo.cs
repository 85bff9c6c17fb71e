using Eltador.FileFormats.AssetFormat;
using Newtonsoft.Json;
using System;

namespace Eltador.FileFormats
{
    public class AssetProjectInfo
    {
        /// <summary>
        /// If this value changes, the whole project structure schould be revisited for potential changes and this value increased accordingly.
        /// </summary>
        public int ProjectFormatVersion { get; } = 1;

        /// <summary>
        /// Defaults of 1 and Y apply only through the parameterless constructor.
        /// </summary>
        public float ScalingFactor { get; set; } = 1;

        /// <summary>
        /// The vertical axis of the project. Other axis are derived from that one.
        /// </summary>
        public Axis UpAxis { get; set; } = Axis.Y;

        public Guid Id { get; set; }

        public string? WorkingTitle { get; set; }

        public string? Comment { get; set; }

        public ThumbnailConfiguration? ThumbnailConfiguration { get; set; }

        public bool IsMaterialEncryptionActive { get; set; }

        /// <summary>
        /// Leaves Id at its default and the optional members null.
        /// </summary>
        public AssetProjectInfo() { }

        [JsonConstructor]
        public AssetProjectInfo(Guid id, int projectFormatVersion, string? workingTitle, string? comment, float scalingFactor, Axis upAxis, ThumbnailConfiguration? thumbnailConfiguration, bool isMaterialEncryptionActive)
        {
            // ProjectFormatVersion is getter-only and always 1, so any stored file with another
            // version is rejected rather than loaded under this schema.
            if (projectFormatVersion != ProjectFormatVersion)
            {
                throw new ArgumentException($"Invalid format version. Expected {ProjectFormatVersion}, got {projectFormatVersion}.", nameof(projectFormatVersion));
            }
            Id = id;
            WorkingTitle = workingTitle;
            Comment = comment;
            ScalingFactor = scalingFactor;
            UpAxis = upAxis;
            ThumbnailConfiguration = thumbnailConfiguration;
            IsMaterialEncryptionActive = isMaterialEncryptionActive;
        }
    }
}

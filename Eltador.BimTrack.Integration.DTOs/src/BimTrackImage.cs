using System;

namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents an image attached to an issue or a viewpoint
    /// </summary>
    [Serializable]
    public class BimTrackImage
    {
        /// <summary>
        /// Gets or sets the unique identifier of the image.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the address of the full image.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// Gets or sets the address of the thumbnail of the image.
        /// </summary>
        public Uri ThumbnailUrl { get; set; }
    }
}

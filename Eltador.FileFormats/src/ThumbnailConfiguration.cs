using GlmSharp;
using Newtonsoft.Json;
using System;

namespace Eltador.FileFormats
{
    /// <summary>
    /// A record with init-only members, so instances can be shared and compared by value.
    /// </summary>
    [Serializable]
    public record ThumbnailConfiguration
    {
        public required vec3 CameraPosition { get; init; }

        /// <summary>
        /// Only the orientation goes through the custom converter; the position uses default
        /// serialization.
        /// </summary>
        [JsonConverter(typeof(Base64ToObjectConverter))]
        public required quat CameraOrientation { get; init; }

        public required float HdriRotation { get; init; }

        /// <summary>
        /// Optional. Decides if the object size indicator will be rendered.
        /// </summary>
        public bool ShowSizeIndicator { get; init; }

        /// <summary>
        /// Optional. Defines the distance in mm. Only taken into account when <see cref="ShowSizeIndicator"/> is set to true.
        /// </summary>
        public float SizeIndicatorDistance { get; init; }
    }
}

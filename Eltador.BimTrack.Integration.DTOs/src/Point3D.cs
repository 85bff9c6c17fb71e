using System;

namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents a point or a direction in BIM Track coordinates
    /// </summary>
    [Serializable]
    public class Point3D
    {
        /// <summary>
        /// Gets or sets the X coordinate.
        /// </summary>
        public double? X { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate.
        /// </summary>
        public double? Y { get; set; }

        /// <summary>
        /// Gets or sets the Z coordinate.
        /// </summary>
        public double? Z { get; set; }
    }
}

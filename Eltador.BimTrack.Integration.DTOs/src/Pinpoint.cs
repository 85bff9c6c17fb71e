using System;

namespace Eltador.BimTrack.Integration.DTOs
{
    /// <summary>
    /// Represents the pin of a viewpoint, placed on the model
    /// </summary>
    [Serializable]
    public class Pinpoint
    {
        /// <summary>
        /// Gets or sets the position of the pin.
        /// </summary>
        public Point3D Position { get; set; }
    }
}
